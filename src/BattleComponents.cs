/*
 * Data for two blasts meeting. BlastBattling links both blast entities with their colors, contact
 * position, normal and a locus entity. BattleGeometry keeps two endpoints, and
 * BattleBlastSpawnData is plain spawn parameters rather than a component.
 */
using UnityEngine;
using Unity.Entities;

public struct BlastBattling : IComponentData
{
	public Entity blastA;
	public Entity blastB;
	
	public Color colorA;
	public Color colorB;
	
	public Vector2  position;
	public Vector2 normal;
	
	public Entity Locus;
}

public struct BattleGeometry : IComponentData
{
    public Vector3 positionA;
    public Vector3 positionB;
}


public struct BattleBlastSpawnData
{
    public Vector3 direction;
    public Vector3 position;
    
    public Color colorA;
    public Color colorB;
}
