using UnityEngine;

/// <summary>
/// The older on-screen-keyboard key of a PC build, kept under a scene's text fields; TextInputWatchdog
/// finds it among its children and shows it only where KeyboardPolicy offers the key.
/// </summary>
public class OpenOSKPC : MonoBehaviour
{
}
