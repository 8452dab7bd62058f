/*
 * Asset holding an inspector-assigned list of Building assets. The getter returns the live list,
 * so changes through it alter the asset.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "BuildingsCollection", menuName = "Buildings/BuildingsCollection")]
public class BuildingsCollection : SerializedScriptableObject
{
    [SerializeField] List<Building> _buildings;

    public List<Building> Buildings => _buildings;
}
