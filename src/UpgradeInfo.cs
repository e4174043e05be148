/*
 * Serializable display data for an upgrade: its id, flavor name and description, and sprite id.
 */
using System;
using UnityEngine;

[Serializable]
public struct UpgradeInfo
{
    public string id;
    public string FlavorName;
    public string FlavorDescription;
    public string SpriteId;
}
