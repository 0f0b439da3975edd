/*
 * Serializable event effects on workers. One spawns workers in healthy, poisoned and hungry counts
 * after a delay; the other kills, poisons or makes hungry an amount of them. Both Validate methods
 * check the worker passed in rather than the Worker field, and fail only when the effect is
 * enabled with no worker.
 */
using System;
using Assets.Scripts;
using UnityEngine;



[Serializable]
public struct SpawnWorkersEffect
{
    public bool Enabled;

    public float Delay;

    public AnimalRegionType Region;


    [Space]
    public RangeInt HealthyCount;

    [Space]
    public RangeInt PoisonedCount;

    [Space]
    public RangeInt HungryCount;

    public WorkerSetting Worker;

    public bool Validate(WorkerSetting worker, ref string message)
    {
        // A disabled effect passes even without a worker.
        if (Enabled &&
            worker == null)
        {
            message = "Workers required";
            return false;
        }

        return true;
    }
}

[Serializable]
public struct AffectWorker
{
    public bool Enabled;
    public bool OnlyAffectScavengers;

    [Serializable]
    public enum EWorkerAffectType
    {
        Kill,
        Poison,
        MakeHungry
    }

    public EWorkerAffectType Effect;
    public RangeInt Amount;
    public WorkerSetting Worker;


    public bool Validate(WorkerSetting worker, ref string message)
    {
        if (Enabled &&
            worker == null)
        {
            message = "Workers required";
            return false;
        }

        return true;
    }
}
