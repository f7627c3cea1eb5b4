/*
 * A serializable release record with the latest and minimum supported versions, installer link,
 * byte size, SHA-256 digest, mandatory flag, notes and date, all kept as plain fields.
 */
using System;
using System.Net.Http;
using DG.Tweening;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[System.Serializable]
public class VersionManifest
{
    public string latestVersion;
    public string minimumSupportedVersion;
    public string installerUrl;
    public long fileSizeBytes;
    public string sha256;
    public bool mandatory;
    public string releaseNotes;
    public string releaseDate;
}
