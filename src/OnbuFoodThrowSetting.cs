/*
 * World interaction setting that holds the food throw prefab.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;


[Serializable]
public class OnbuFoodThrowSetting : AnimalWorldInteractionSetting
{
    public OnbuFoodThrow Prefab;
}
