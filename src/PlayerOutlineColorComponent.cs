using UnityEngine;

/// <summary>
/// Lets PlayerOutlineColor be authored on a GameObject and read back from its entity.
/// </summary>
public class PlayerOutlineColorComponent : ComponentDataWrapper<PlayerOutlineColor> { }
