/*
 * Unity component that only holds an inspector-assigned Transform, BackgroundObjectRoot, for other
 * code to read.
 */
using UnityEngine;

namespace Assets.Scripts.Systems
{
  public class BiomeTileBehaviour : MonoBehaviour
  {
    public Transform BackgroundObjectRoot;
  }
}
