/*
 * Per-player tuning values shown in the Unity inspector under section headings. They cover the
 * animation prefix, movement speeds, blast, fireball and dash power and drain, and maximum
 * stamina.
 */
using Unity.Entities;
using UnityEngine;


[System.Serializable]
public struct PlayerStats : IComponentData
{
	[Header("Animation")]
	public string AnimationPrefix;

	[Header("Movement")]
	public float runSpeed;
	[Header("Movement")]
	public float flySpeed;
	[Header("Movement")]
	public float jumpSpeed;
	
	[Header("Blasting")]
	public float blastPower;
	[Header("Blasting")]
	public float blastDrain;
	[Header("Blasting")]
	public float fireballPower;
	[Header("Blasting")]
	public float fireballDrain;
	
	[Header("Dashing")]
	public float dashPower;
	[Header("Dashing")]
	public float dashDrain;
	[Header("Dashing")]
	public float dashSpeed;
	
	[Header("Stamina")]
	public float maxStamina;
}
/// <summary>
/// Without explicit values, BasicGuy is 0, PianoMan 1, ArmDude 2 and FingerGunGirl 3.
/// </summary>
public enum PlayableCharacters
{
	BasicGuy,
	PianoMan,ArmDude,FingerGunGirl
}
