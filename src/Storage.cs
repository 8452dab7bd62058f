/*
 * Second item-container singleton with no extra behaviour, plus a serializable tab record holding
 * a title, an all flag and an item type.
 */
using System;
using UnityEngine;

public class Storage : ItemStorage<Storage>
{
}

[Serializable]
public class StorageTab
{
    public string title;
    public bool all;
    public ItemType type;
}
