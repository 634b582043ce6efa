/*
 * Runs PermissionAssignmentValidator over changes in a company with roles enabled, an owner
 * u-owner and members u-admin and u-member. Validate packs the company, target email, caller id,
 * proposed grants and the caller's own grants into a change. The last array it passes is always
 * empty. Each assert pins the error code for one rule.
 */
using FendeVio.Models;
using FendeVio.Models.Validators;
using Xunit;

namespace Estimating.Tests.Models;

public class PermissionAssignmentTests
{
    private static Company NewCompany()
    {
        var company = new Company("c1", "owner", DateTime.UtcNow, DateTime.UtcNow, "Glass Co", new Address(),
            new Owner { Id = "u-owner", Email = "owner@example.com" }, "555")
        {
            RolesAndPermissionsEnabled = true
        };
        company.Members.Add(new CompanyMember { Id = "u-admin", Email = "admin@example.com" });
        company.Members.Add(new CompanyMember { Id = "u-member", Email = "member@example.com" });
        return company;
    }

    /// <summary>
    /// Builds a permission on the group's resource with the listed action names.
    /// </summary>
    private static ResourcePermission Grant(PermissionGroupDefinition group, params string[] actions) =>
        new(group.Resource, actions.ToList());

    private static PermissionAssignmentValidationResult Validate(string target, string caller,
        ResourcePermission[] proposed, params ResourcePermission[] callerHas) =>
        PermissionAssignmentValidator.Validate(new PermissionAssignmentChange(
            NewCompany(), target, proposed, caller, callerHas, Array.Empty<ResourcePermission>()));

    [Fact]
    public void OwnerMayGrantAnyKnownPermission()
    {
        // The owner may grant account-admin actions such as ViewChangeLog.
        var result = Validate("member@example.com", "u-owner",
            new[] { Grant(PermissionGroups.Catalogs, "CreateCatalog"), Grant(PermissionGroups.AccountAdmin, "ViewChangeLog") });

        Assert.True(result.IsValid);
    }

    [Fact]
    public void AssignerIsHeldToTheRules()
    {
        var admin = Grant(PermissionGroups.AccountAdmin, "AssignRoles");

        // A member holding no AssignRoles grant cannot assign anything.
        Assert.Equal(PermissionAssignmentValidator.CodeNotAuthorizedToAssign,
            Validate("admin@example.com", "u-member", new[] { Grant(PermissionGroups.Jobs, "UpdateJob") }).ErrorCode);
        // Even with AssignRoles, an admin cannot grant an owner-only action.
        Assert.Equal(PermissionAssignmentValidator.CodeOwnerOnlyGrant,
            Validate("member@example.com", "u-admin", new[] { Grant(PermissionGroups.AccountAdmin, "ViewChangeLog") }, admin).ErrorCode);
        // Target and caller are the same admin, so changing their own permissions is refused.
        Assert.Equal(PermissionAssignmentValidator.CodeCannotSelfElevate,
            Validate("admin@example.com", "u-admin", new[] { Grant(PermissionGroups.Jobs, "UpdateJob") }, admin).ErrorCode);
        // The owner's member row cannot be edited, even by the owner.
        Assert.Equal(PermissionAssignmentValidator.CodeOwnerRowReadOnly,
            PermissionAssignmentValidator.Validate(new PermissionAssignmentChange(OwnerAsMember(), "owner@example.com",
                Array.Empty<ResourcePermission>(), "u-owner", Array.Empty<ResourcePermission>(), Array.Empty<ResourcePermission>())).ErrorCode);
    }

    private static Company OwnerAsMember()
    {
        // Adding the owner as a member gives the change an owner row to target.
        var company = NewCompany();
        company.Members.Add(new CompanyMember { Id = "u-owner", Email = "owner@example.com" });
        return company;
    }
}
