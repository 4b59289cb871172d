/*
 * Gates entry to the main menu behind a connectivity check and a version check. Start installs the
 * EncryptedPlayerPrefs key strings, then tests connectivity synchronously. If that succeeds, three
 * chained coroutines store the menu-ad and death-ad flags and then fetch the version text, which
 * decides between loading "_MaintMenu" and showing the oldVersion panel. That panel's button calls
 * act_UpdateGame, which opens storeLink.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.UI;

public class VersionControl : MonoBehaviour
{
    [SerializeField]
    private GameObject oldVersion;

    [SerializeField]
    private UILabel lbl_ConnectionText;
    public string storeLink;

    bool checkConnection;

    private void Start()
    {
        EncryptedPlayerPrefs.keys = new string[5];
        EncryptedPlayerPrefs.keys[0] = "PREFS_KEY_PLACEHOLDER_0";
        EncryptedPlayerPrefs.keys[1] = "PREFS_KEY_PLACEHOLDER_1";
        EncryptedPlayerPrefs.keys[2] = "PREFS_KEY_PLACEHOLDER_2";
        EncryptedPlayerPrefs.keys[3] = "PREFS_KEY_PLACEHOLDER_3";
        EncryptedPlayerPrefs.keys[4] = "PREFS_KEY_PLACEHOLDER_4";

        lbl_ConnectionText.text = "Connecting";
        // HasConnection blocks Start until the request opens or throws. With no connection, none
        // of the coroutines start.
        checkConnection = HasConnection();

        if (checkConnection)
        {
            StartCoroutine(getAdState());
            lbl_ConnectionText.text = "Checking Version";
        }
        else
        {
            lbl_ConnectionText.text = "No Internet Connection";
        }
    }


    IEnumerator getAdState()
    {
        WWW www = new WWW("http://game-config.example//chaosstrike/menureklam.txt");
        yield return www;

        // Only an exact "0" stores "0"; any other reply, including an empty one from a failed
        // request, stores "1". getDeathAdState applies the same rule to its own key.
        if (www.text == "0")
        {
            EncryptedPlayerPrefs.SetString("menuReklam", "0");

            print("menude reklam basma");
        }
        else
        {
            EncryptedPlayerPrefs.SetString("menuReklam", "1");

            print("menude reklam bas");
        }
        StartCoroutine(getDeathAdState());
    }

    IEnumerator getDeathAdState()
    {
        WWW www = new WWW("http://game-config.example//chaosstrike/olureklam.txt");
        yield return www;

        if (www.text == "0")
        {
            EncryptedPlayerPrefs.SetString("oluReklam", "0");

            print("ölümde reklam basma");
        }
        else
        {
            EncryptedPlayerPrefs.SetString("oluReklam", "1");

            print("ölümde reklam bas");
        }
        StartCoroutine(getVersion());
    }

    IEnumerator getVersion()
    {
        WWW www = new WWW("http://game-config.example//chaosstrike/versionAndroid.txt");
        yield return www;

        // A failed request shows the no-connection text. Otherwise an exact string match is
        // required; any other reply, even with trailing whitespace, shows the update prompt.
        if (!string.IsNullOrEmpty(www.error))
        {
            lbl_ConnectionText.text = "No Internet Connection";
        }
        else if (www.text == "v2.0")
        {
            lbl_ConnectionText.text = "Loading...";
            Application.LoadLevel("_MaintMenu");
        }
        else
        {
            lbl_ConnectionText.text = "New version available... Please UPDATE for better gameplay experience";
            oldVersion.SetActive(true);
        }
    }

    public void act_UpdateGame()
    {
        Application.OpenURL(storeLink);
    }

    /// <summary>
    /// Returns true if a read stream to a fixed site can be opened and false on any exception; the
    /// stream is disposed without being read.
    /// </summary>
    public static bool HasConnection()
    {
        try
        {
            using (var client = new WebClient())
            {
                using (var stream = client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
        }
        catch
        {
            return false;
        }
    }
}
