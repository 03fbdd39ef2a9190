/*
 * Turns one EyeGuyDeathSpawnData into effects: above strength 0.5 it places a visual whose terrain
 * hole is sized by the uncapped strength, and in every case it fires an area attack at the same
 * spot.
 */
using Unity.Entities;
using Unity.Mathematics;
using CRash.ECS.Rigidbodies;
using UnityEngine;
using CRash.ECS;

public static class EyeGuyDeathSpawn
{
    public static void Spawn(EyeGuyDeathSpawnData data)
    {
        GameSettings settings = CRBootstrap.Settings;

        GameObject deathPrefab = settings.EyeGuyDeath;

        if(data.strength > 0.5f)
        {
            GameObject visual = UnityEngine.Object.Instantiate(deathPrefab, data.position, Quaternion.identity);
            MakeHoleInTerrain hole = visual.AddComponent<MakeHoleInTerrain>();
            hole.holeSize = data.strength;
        }
    
        float2 up = new float2(0, 1);

        // Direction points away from the world origin; at the origin itself normalizesafe falls
        // back to straight up.
        PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData { position = data.position, Radius = 3f,
            Damage = 10,
            originator = default,
            direction = math.normalizesafe((Vector2)data.position, up) });
    }
}
