using System.Collections.Generic;

namespace FendeVio.Models
{
/// <summary>A (resource, actions[]) pair, mirroring gRPC ResourcePermission.</summary>
public sealed class ResourcePermission
{
	/// <summary>
	/// The actions list is stored as given, not copied, so later changes by the caller show
	/// through.
	/// </summary>
	public ResourcePermission(string resource, List<string> actions)
	{
		Resource = resource;
		Actions = actions;
	}

	public string Resource
	{
		get;
		set;
	}

	public List<string> Actions
	{
		get;
		set;
	}
}

/// <summary>One company member's effective permissions, keyed by their User.email.</summary>
public sealed class MemberPermissionSnapshot
{
	/// <summary>
	/// The permissions list is kept by reference, the same as in ResourcePermission.
	/// </summary>
	public MemberPermissionSnapshot(string email, List<ResourcePermission> permissions)
	{
		Email = email;
		Permissions = permissions;
	}

	public string Email
	{
		get;
		set;
	}

	public List<ResourcePermission> Permissions
	{
		get;
		set;
	}
}

/// <summary>
/// Result of GET /me/permissions. RolesAndPermissionsEnabled mirrors Company.rolesAndPermissionsEnabled;
/// when false the caller is an admin and Permissions is empty.
/// </summary>
public sealed class MePermissionsResponse
{
	public bool RolesAndPermissionsEnabled
	{
		get;
		set;
	}

	public bool IsCompanyOwner
	{
		get;
		set;
	}

	/// <summary>
	/// Starts empty, so a response without permissions enumerates to nothing rather than null.
	/// </summary>
	public List<ResourcePermission> Permissions
	{
		get;
		set;
	} = new List<ResourcePermission>();
}
}
