using UnityEngine;
using Utilities;

/// <summary>
/// Determines how a worker type is controlled, animated and dies
/// </summary>
public class WorkerSetting : ScriptableObjectGUID
{
    public bool MainWorker;
    /// <summary>
    /// Seconds, as other time values here are.
    /// </summary>
    public float DeathTime;

    public float MovementSpeed;

    public bool CanPerformFreeCarry;
    public bool CanPerformContractWork;
    public bool CanBeEmployed;
    /// <summary>
    /// Scales how much a worker of this type carries.
    /// </summary>
    public float CarryMultiplier;

    public WorkerAnimation FreeWorkerAnimation;
    public WorkerAnimation DefaultAnimation;
}
