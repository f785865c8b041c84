/*
 * Serializable volume and pitch pair, both defaulting to 1.
 */
using UnityEngine;

[System.Serializable]
public class VolumeSettings
{
    public float volume = 1f;
    public float pitch = 1f;
}
