/*
 * World interaction setting pairing a doctor balloon prefab with an Onbu body part location.
 */
using DG.Tweening;
using System;
using UnityEngine;



[Serializable]
public class OnbuDoctorBalloonSetting : AnimalWorldInteractionSetting
{
    public OnbuBodypartLocation Location;
    public OnbuDoctorBalloon Prefab;
}
