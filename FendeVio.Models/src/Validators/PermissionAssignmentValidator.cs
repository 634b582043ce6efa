/*
 * Decides whether a caller may set a proposed list of resource permissions on a company member,
 * and returns the first failed check as a code and message. Validate reads everything from the
 * change record: the company's feature flag, members and owner, and the caller's and target's
 * existing permissions. It looks nothing else up. Checks run in a fixed order: feature gate,
 * member lookup, owner row, caller authority and resource names. The owner-only and self-grant
 * checks run last, and only when the caller is not the owner.
 */
namespace FendeVio.Models.Validators;

/// <summary>
/// The explicit inputs for validating one proposed permission assignment against a company: the company, the target member,
/// the proposed permissions, the calling user, and the existing permissions of the caller and of the target.
/// </summary>
public sealed record PermissionAssignmentChange(
    Company Company,
    string TargetMemberEmail,
    IReadOnlyList<ResourcePermission> ProposedPermissions,
    string CallerUserId,
    IReadOnlyList<ResourcePermission> CallerExistingPermissions,
    IReadOnlyList<ResourcePermission> TargetExistingPermissions);

/// <summary>
/// The outcome of validating a permission assignment, with the error code and message when it was rejected.
/// </summary>
public sealed record PermissionAssignmentValidationResult(bool IsValid, string? ErrorCode, string? Message)
{
    public static readonly PermissionAssignmentValidationResult Valid = new(true, null, null);
    public static PermissionAssignmentValidationResult Invalid(string code, string message) => new(false, code, message);
}

/// <summary>
/// Pure grant validation: the feature-gate, member lookup, owner-row read-only guard, assigner authorization, known-resource check,
/// owner-only-grant guard, and self-elevation guard. All input arrives as the explicit <see cref="PermissionAssignmentChange"/> record.
/// </summary>
public static class PermissionAssignmentValidator
{
    public const string CodeFeatureDisabled = "RolesAndPermissionsDisabled";
    public const string CodeOwnerRowReadOnly = "OwnerRowReadOnly";
    public const string CodeOwnerOnlyGrant = "OwnerOnlyGrant";
    public const string CodeNotAuthorizedToAssign = "NotAuthorizedToAssign";
    public const string CodeMemberNotFound = "MemberNotFound";
    public const string CodeCannotSelfElevate = "CannotSelfElevate";
    public const string CodeInvalidAction = "InvalidAction";

    public static PermissionAssignmentValidationResult Validate(PermissionAssignmentChange change)
    {
        var company = change.Company;

        if (!company.RolesAndPermissionsEnabled)
        {
            return PermissionAssignmentValidationResult.Invalid(CodeFeatureDisabled, "Roles and permissions are not enabled for this company.");
        }

        // Email matching uses ==, so it is exact and case-sensitive, and if several members share
        // an email the first is taken.
        var target = company.Members.FirstOrDefault(m => m.Email == change.TargetMemberEmail);
        if (target == null)
        {
            return PermissionAssignmentValidationResult.Invalid(CodeMemberNotFound, "No member with email '" + change.TargetMemberEmail + "' was found in the company.");
        }

        // An owner caller skips the owner-only and self-elevation checks further down.
        var ownerUserId = company.Owner.Id;
        var callerIsOwner = ownerUserId == change.CallerUserId;

        // The null test stops a member without an Id from matching an owner whose Id is also null.
        if (target.Id != null && target.Id == ownerUserId)
        {
            return PermissionAssignmentValidationResult.Invalid(CodeOwnerRowReadOnly, "The company owner has all permissions implicitly and cannot be assigned permissions.");
        }

        // A non-owner has authority only through an existing AccountAdmin entry whose actions
        // contain the exact string "AssignRoles".
        var callerHasAssignRoles = change.CallerExistingPermissions.Any(p => p.Resource == PermissionGroups.AccountAdmin.Resource && p.Actions.Contains("AssignRoles"));

        if (!callerIsOwner && !callerHasAssignRoles)
        {
            return PermissionAssignmentValidationResult.Invalid(CodeNotAuthorizedToAssign, "Only the company owner or an Account Admin can assign permissions.");
        }

        // All proposed resources must appear in WildcardResources, and the first unknown one is
        // reported. An empty proposed list passes this and every later check.
        foreach (var proposed in change.ProposedPermissions)
        {
            if (!PermissionGroups.WildcardResources.Contains(proposed.Resource))
            {
                return PermissionAssignmentValidationResult.Invalid(CodeInvalidAction, "Unknown resource '" + proposed.Resource + "'.");
            }
        }

        if (!callerIsOwner)
        {
            // A non-owner may keep owner-only resources the target already holds but may not add
            // new ones. For example, if the target holds owner-only X, proposing X passes while
            // proposing owner-only Y fails. Only resource names are compared here, not actions.
            var targetOwnerOnlyResourcesAlreadyHeld = new HashSet<string>(change.TargetExistingPermissions.Where(p => PermissionGroups.IsOwnerOnlyResource(p.Resource)).Select(p => p.Resource));

            foreach (var proposed in change.ProposedPermissions)
            {
                if (PermissionGroups.IsOwnerOnlyResource(proposed.Resource) && !targetOwnerOnlyResourcesAlreadyHeld.Contains(proposed.Resource))
                {
                    return PermissionAssignmentValidationResult.Invalid(CodeOwnerOnlyGrant, "Only the company owner can grant permissions on '" + proposed.Resource + "'.");
                }
            }

            // When a non-owner edits their own row, each proposed resource and action must already
            // be among the caller's permissions. For example, holding R with {View} and proposing
            // R with {View, Edit} fails, because Edit is missing.
            if (target.Id != null && target.Id == change.CallerUserId)
            {
                // ToDictionary throws if the caller's existing list contains the same resource
                // twice.
                var callerPermissions = change.CallerExistingPermissions.ToDictionary(p => p.Resource, p => new HashSet<string>(p.Actions));

                foreach (var proposed in change.ProposedPermissions)
                {
                    if (!callerPermissions.TryGetValue(proposed.Resource, out var callerActions))
                    {
                        return PermissionAssignmentValidationResult.Invalid(CodeCannotSelfElevate, "You cannot grant yourself permissions you do not already have.");
                    }

                    if (proposed.Actions.Any(a => !callerActions.Contains(a)))
                    {
                        return PermissionAssignmentValidationResult.Invalid(CodeCannotSelfElevate, "You cannot grant yourself permissions you do not already have.");
                    }
                }
            }
        }

        return PermissionAssignmentValidationResult.Valid;
    }
}
