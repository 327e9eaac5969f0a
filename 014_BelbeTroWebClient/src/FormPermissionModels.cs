/*
 * Immutable records for the catalog: an action pairs a label with a permission key, a binding ties
 * a form id, route and name to its actions, and the tree nests components, modules and forms.
 */
using System.Collections.Generic;

namespace BelbeTro.Web.Client;

public sealed record FormPermissionAction(
    string ActionLabel,
    string PermissionKey);

public sealed record FormPermissionBinding(
    string FormId,
    string Route,
    string FormName,
    IReadOnlyList<FormPermissionAction> Actions);

public sealed record RoleFormTreeForm(
    string Id,
    string Name,
    string Route,
    IReadOnlyList<FormPermissionAction> Actions);

public sealed record RoleFormTreeModule(
    string Id,
    string Name,
    IReadOnlyList<RoleFormTreeForm> Forms);

public sealed record RoleFormTreeComponent(
    string Id,
    string Name,
    IReadOnlyList<RoleFormTreeModule> Modules);
