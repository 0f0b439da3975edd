/*
 * Gathers scene objects under one component so other code can reach them: cameras and their
 * targets, world map transforms, the animal's transforms and animator, the primary light, the
 * music player, the UI root and the console. It has only public fields and no behavior of its own.
 */
using UnityEngine;
using QFSW.QC;

public class SceneReferences : MonoBehaviour
{
	public UIRoot UIRoot;
	public MusicPlayer MusicPlayer;

    /// <summary>The player camera.</summary>
    public Camera Camera;

	public Camera FlatGroundAndSkyCamera;

    public Camera PlateauZPreparationCamera;

	public Transform AnimalViewCameraTarget;
	public Transform OverviewCameraTarget;
	public Transform CameraClosestPosition;

    public Camera WorldMapCamera;
	public Transform WorldMapRoot;
	public Transform BoundingBox;
	public Transform WorldMapCameraPivot;
	public Transform WorldMapCameraCloseTarget;
	public Transform WorldMapCameraFarTarget;

    public Transform Animal;
	public Transform AnimalZero;
	public Transform WorldRoot;
	public Transform BackgroundRoot;
	public Transform SoundEffectParent;
	public Animator AnimalAnimator;
	public Transform FoodThrowTargetResting;
	public Transform FoodThrowTargetWalking;
	public OnbuBodypartLocationManager OnbuBodypartLocationManager;
	public Light PrimaryLight;
	public QuantumConsole Console;
}
