/*
 * Holds the signed-in user's identity, roles and permissions in static state for the whole app.
 * LoadFromMe wipes everything through Clear and refills it from a MeDto. The badge text is
 * computed last because it depends on IsAdmin and the role list. Permission checks return true for
 * admins before looking at anything else, and codes match case-insensitively.
 */
using System.Collections.Generic;
namespace CYRIVIA.Mobile.Services;

/// <summary>
/// Giriş yapan kullanıcı oturumu. İzinler ve roller API <c>/api/me</c> yanıtından yüklenir.
/// </summary>
public static class MobileSession
{
    public static int UserId { get; private set; }
    public static string Username { get; private set; } = "";
    public static string FullName { get; private set; } = "";
    public static bool IsAdmin { get; private set; }
    public static string RolRozeti { get; private set; } = "";

    /// <summary>
    /// This code set is filled alongside _maskeler, and lookups ignore case.
    /// </summary>
    private static readonly HashSet<string> _permissions = new(StringComparer.OrdinalIgnoreCase);

    // CRUDAE maske eşlemesi: izin code → (C,R,U,D,A,E)
    private static readonly Dictionary<string, (bool C, bool R, bool U, bool D, bool A, bool E)> _maskeler = new(StringComparer.OrdinalIgnoreCase);

    private static readonly List<string> _roleNames = new();

    public static IReadOnlyList<string> RoleNames => _roleNames;

    /// <summary>
    /// Admins show "Yönetici" regardless of their roles, users without roles show "Personel", and
    /// everyone else shows all roles joined with " · ".
    /// </summary>
    public static string RoleDisplay =>
        IsAdmin ? "Yönetici" : _roleNames.Count > 0 ? string.Join(" · ", _roleNames) : "Personel";

    public static bool HasPermission(string permissionCode)
    {
        if (IsAdmin) return true;
        return _permissions.Contains(permissionCode);
    }

    public static void Clear()
    {
        UserId = 0;
        Username = "";
        FullName = "";
        IsAdmin = false;
        RolRozeti = "";
        _permissions.Clear();
        _maskeler.Clear();
        _roleNames.Clear();
    }

    /// <summary>
    /// CRUDAE eylem bazlı yetki kontrolü. eylem: 'C','R','U','D','A','E'
    /// </summary>
    public static bool HasPermission(string permissionCode, char eylem)
    {
        if (IsAdmin) return true;
        // A code with a mask answers per action, and an unknown action letter yields false.
        // Without a mask entry, the check falls back to plain set membership.
        if (_maskeler.TryGetValue(permissionCode, out var m))
        {
            return eylem switch
            {
                'C' => m.C,
                'R' => m.R,
                'U' => m.U,
                'D' => m.D,
                'A' => m.A,
                'E' => m.E,
                _ => false
            };
        }
        return _permissions.Contains(permissionCode);
    }

    public static void LoadFromMe(Api.MeDto me)
    {
        Clear();
        UserId = me.UserId;
        Username = me.Username;
        // A blank full name falls back to the username.
        FullName = string.IsNullOrWhiteSpace(me.FullName) ? me.Username : me.FullName;
        IsAdmin = me.IsAdmin;
        foreach (var r in me.Roles)
        {
            // Skips blank role names and exact duplicates. List.Contains compares with case here,
            // unlike the permission lookups.
            if (!string.IsNullOrWhiteSpace(r) && !_roleNames.Contains(r))
                _roleNames.Add(r);
        }
        foreach (var p in me.Permissions)
        {
            if (!string.IsNullOrWhiteSpace(p.Code))
            {
                _permissions.Add(p.Code);
                // A repeated code overwrites the earlier mask, so the last entry in the list wins.
                _maskeler[p.Code] = (p.C, p.R, p.U, p.D, p.A, p.E);
            }
        }

        RolRozeti = RolRozetiHesapla();
        Android.Util.Log.Info("KRAL",
            $"[AUTHZ] API oturumu — User {UserId}: {_permissions.Count} izin, IsAdmin={IsAdmin}");
    }

    private static string RolRozetiHesapla()
    {
        if (IsAdmin)
            return RoleDisplay;

        if (_roleNames.Count == 0)
            return RoleDisplay;

        if (_roleNames.Count == 1)
            return _roleNames[0];

        // For example, roles A, B and C give "A +2 rol".
        return $"{_roleNames[0]} +{_roleNames.Count - 1} rol";
    }
}
