// Stands in for the UnityAndroidPermissions plugin (AndroidPermissionsManager, AndroidPermissionCallback):
// a permission asked for is granted at once; IsPermissionGranted reports the ones granted so far.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidPermissionCallback
{
    internal readonly Action<string> OnGranted;
    internal readonly Action<string> OnDenied;

    public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback)
    {
        OnGranted = onGrantedCallback;
        OnDenied = onDeniedCallback;
    }
}

public static class AndroidPermissionsManager
{
    static readonly HashSet<string> granted = new HashSet<string>();

    public static bool IsPermissionGranted(string permissionName) => granted.Contains(permissionName);

    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        foreach (string permission in permissionNames)
        {
            granted.Add(permission);
            Debug.Log("Android permission granted: " + permission);
            callback?.OnGranted?.Invoke(permission);
        }
    }
}
