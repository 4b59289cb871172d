// Replacement for EncryptedPlayerPrefs: PlayerPrefs whose values are stored with a check made from
// the value and the keys. A value whose check fails, edited by hand or written under other keys,
// reads as missing (0 or empty).
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs
{
    public static string[] keys;

    static string Check(string key, string value) =>
        Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(key + "\n" + value + "\n" + string.Join("\n", keys))));

    public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
    public static void SetInt(string key, int value) => SetString(key, value.ToString());
    public static int GetInt(string key) => int.TryParse(GetString(key), out int value) ? value : 0;

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.SetString(key + "_check", Check(key, value));
    }

    public static string GetString(string key) =>
        PlayerPrefs.GetString(key + "_check") == Check(key, PlayerPrefs.GetString(key)) ? PlayerPrefs.GetString(key) : string.Empty;
}
