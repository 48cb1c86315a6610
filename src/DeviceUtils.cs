/*
 * Returns a per-install identifier: a random GUID created on the first call, saved in PlayerPrefs
 * under "IFA", and returned unchanged afterwards.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

class DeviceUtils {

    public static string GetIFA() {
        string key = "IFA";
        string ifa;
        if (PlayerPrefs.HasKey (key)) {
            ifa = PlayerPrefs.GetString (key);
        } else {
            ifa = System.Guid.NewGuid ().ToString ();
            PlayerPrefs.SetString (key, ifa);
            PlayerPrefs.Save ();
        }

        return ifa;
    }
}
