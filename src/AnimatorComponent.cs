/*
 * Holds a tk2d sprite animator reference and a facing value that starts at 1.
 */
using UnityEngine;

public class AnimatorComponent : MonoBehaviour
{
    public tk2dSpriteAnimator anim;
    public float Facing = 1f;
}
