/*
 * Keeps five pools of reusable hit effects and spawns terrain-deforming impacts that also start
 * area attacks through PlayerAttackSpawnSystem. InitPool must run before any pooled spawn, since
 * it creates the lists that the Find and Spawn methods read. A pooled object counts as free while
 * it is inactive in the hierarchy; a Spawn call moves and activates it, and something else has to
 * deactivate it to return it to the pool. The large, fireball and ship hits instead instantiate
 * new objects from GameSettings prefabs on every call.
 */
using Unity.Entities;
using Unity.Mathematics;
using CRash.ECS.Rigidbodies;
using UnityEngine;
using System.Collections.Generic;
using CRash.ECS.Attacks;

//This system is just to manage an object pool of Hit objects that spawn when a player attacks the ground.
//It deforms terrain and has a few visual effects so that it's cool.
public static class GroundHitSpawnSystem
{

    /// <summary>
    /// Each list holds the pooled copies of one prefab; all five get the same length from InitPool.
    /// </summary>
    static List<GameObject> groundHits;
    static List<GameObject> playerHits;
    static List<GameObject> fireHits;
    static List<GameObject> otherHits;
    static List<GameObject> deathHits;

    public static void InitPool(int size)
    {
        // Every pooled copy is parented under this one holder object; a second InitPool call makes
        // another holder and replaces the lists with new ones.
        var parent = new GameObject("ReusableHits");
        groundHits = new List<GameObject>();
        playerHits = new List<GameObject>();
        fireHits = new List<GameObject>();
        deathHits = new List<GameObject>();

        otherHits = new List<GameObject>();
        // Each pass adds one inactive copy to every pool, so size 4 gives 20 objects in total.
        for (int i = 0; i < size; ++i)
        {
            var groundHit = UnityEngine.Object.Instantiate(CRBootstrap.Settings.GroundHitPrefab);
            groundHit.transform.parent = parent.transform;
            groundHit.SetActive(false);
            groundHits.Add(groundHit);

            var playerHit = UnityEngine.Object.Instantiate(CRBootstrap.Settings.PlayerHitPrefab);
            playerHit.transform.parent = parent.transform;
            playerHit.SetActive(false);
            playerHits.Add(playerHit);

            var fireHit = UnityEngine.Object.Instantiate(CRBootstrap.Settings.PlayerBurningPrefab);
            fireHit.transform.parent = parent.transform;
            fireHit.SetActive(false);
            fireHits.Add(fireHit);

            var otherHit = UnityEngine.Object.Instantiate(CRBootstrap.Settings.PlayerOtherHitPrefab);
            otherHit.transform.parent = parent.transform;
            otherHit.SetActive(false);
            otherHits.Add(otherHit);

            var deathHit = UnityEngine.Object.Instantiate(CRBootstrap.Settings.PlayerDeathPrefab);
            deathHit.transform.parent = parent.transform;
            deathHit.SetActive(false);
            deathHits.Add(deathHit);

        }
    }


    /// <summary>
    /// Returns the first pooled object that is inactive in the hierarchy, scanning from index 0, or
    /// null when all are in use; the four finders below work the same way on their own lists.
    /// </summary>
    static GameObject FindActiveGroundHit()
    {
        for (int i = 0; i < groundHits.Count; ++i)
        {
            if (!groundHits[i].activeInHierarchy)
                return groundHits[i];
        }

        return null;
    }

    static GameObject FindActivePlayerHit()
    {
        for (int i = 0; i < playerHits.Count; ++i)
        {
            if (!playerHits[i].activeInHierarchy)
                return playerHits[i];
        }

        return null;
    }

    static GameObject FindActiveFireHit()
    {
        for (int i = 0; i < fireHits.Count; ++i)
        {
            if (!fireHits[i].activeInHierarchy)
                return fireHits[i];
        }

        return null;
    }

    static GameObject FindActiveOtherHit()
    {
        for (int i = 0; i < otherHits.Count; ++i)
        {
            if (!otherHits[i].activeInHierarchy)
                return otherHits[i];
        }

        return null;
    }

    static GameObject FindActiveDeathHit()
    {
        for (int i = 0; i < deathHits.Count; ++i)
        {
            if (!deathHits[i].activeInHierarchy)
                return deathHits[i];
        }

        return null;
    }

    public static GameObject SpawnPlayerHit(Vector3 position, Quaternion rotation)
    {
        var obj = FindActivePlayerHit();

        // With every pooled copy active, this hands back a new empty GameObject with no effect, so
        // callers still get a non-null object; it is not added to any pool.
        if (obj == null)
            return new GameObject();

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        // Only this pool resets scale on reuse; the other pools keep whatever scale their copies
        // already had.
        obj.transform.localScale = Vector3.one;
        obj.SetActive(true);

        return obj;
    }

    public static GameObject SpawnFireHit(Vector3 position, Quaternion rotation)
    {
        var obj = FindActiveFireHit();

        if (obj == null)
            return new GameObject();

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);

        return obj;
    }

    public static GameObject SpawnPlayerDeath(Vector3 position, Quaternion rotation)
    {
        var obj = FindActiveDeathHit();

        if (obj == null)
            return new GameObject();

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);

        return obj;
    }

    public static GameObject SpawnOtherHit(Vector3 position, Quaternion rotation)
    {
        var obj = FindActiveOtherHit();

        if (obj == null)
            return new GameObject();

        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);

        return obj;
    }

    public static void SpawnLargeGroundHit(GroundHitSpawnData data)
    {
        GameSettings settings = CRBootstrap.Settings;

        GameObject hitEffect = settings.BigLandingPrefab;
        // The effect's up axis is turned toward the surface normal, with forward kept along world
        // Z.
        var visual = UnityEngine.Object.Instantiate(hitEffect, data.position, Quaternion.LookRotation(Vector3.forward, data.normal));

        //Then add the terrain deformation script
        var hole = visual.AddComponent<MakeHoleInTerrain>();
        // A fixed hole of 1 also sets the attack radius to 1, paired with a flat 160 damage.
        hole.holeSize = 1f;
        //This is a spherical area that will push enemies, and damage them.
        PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData
        {
            position = data.position,
            Radius = hole.holeSize,
            Damage = 160,
            originator = data.Originator
        });
    }

    public static void SpawnGroundHit(GroundHitSpawnData data)
    {
        //this check here is purely to deform the terrain once.
        if (data.strength > 0.5f)
        {
            var obj = FindActiveGroundHit();

            // An exhausted pool skips the whole impact, including the sound and the attack.
            if (obj == null)
                return;

            // Rotation is not reset here, so a reused ground hit keeps its previous rotation.
            obj.transform.position = data.position; 
            obj.SetActive(true);

            // Damage below 10 is raised to 10; for example 4 becomes 10 and 25 stays 25.
            data.Damage = math.max(data.Damage, 10);

            //Then add the terrain deformation script
            var hole = obj.AddComponent<MakeHoleInTerrain>();
            // Strength must exceed 0.5 to get here, so the hole and the attack radius fall in
            // (0.5, 1]: strength 0.8 gives 0.8, strength 3 gives 1.
            hole.holeSize = Mathf.Min(data.strength, 1f);

            CRBootstrap.Settings.PlayBonkSound();

            // skipAttack keeps the visual, hole and sound but leaves out the damaging area.
            if(!data.skipAttack)
            PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData
            {
                position = data.position,
                direction = (Vector2)data.normal,
                Radius = hole.holeSize,
                Damage = data.Damage,
                originator = data.Originator,
                isProjectile = 0
            });
        }

    }

    public static void SpawnFireballHit(BlastSpawnData data)
    {
        GameSettings settings = CRBootstrap.Settings;

        GameObject hitEffect = settings.FireballHitPrefab;
        CRBootstrap.Settings.PlayBonkSound();

        var visual = UnityEngine.Object.Instantiate(hitEffect, data.position, Quaternion.LookRotation(Vector3.forward, data.direction));
        // The prefab must carry a FireballHitVisuals component, since the GetComponent result is
        // used directly.
        visual.GetComponent<FireballHitVisuals>().SetColor(data.color);
        visual.transform.position = data.position;
        visual.SetActive(true);
        //Then add the terrain deformation script
        var hole = visual.AddComponent<MakeHoleInTerrain>();
        // Hole size is half the duration, clamped to [0.51, 1.51]: duration 1 gives 0.51, duration
        // 2 gives 1.0, duration 4 gives 1.51; the attack radius uses the same value.
        hole.holeSize = Mathf.Min(Mathf.Max(data.duration * 0.5f, 0.51f), 1.51f);

        Debug.DrawRay(data.position, data.direction, Color.green, 1f);
        // Melee blasts are flagged 0 and everything else 1 in the attack's isProjectile byte.
        byte isProjectileAsByte = data.isMelee ? (byte)0 : (byte)1;
        //This is a spherical area that will push enemies, and damage them.
        PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData
        {
            position = data.position,
            Radius = hole.holeSize,
            direction = (Vector2)data.direction,
            Damage = data.Damage,
            originator = data.parent,
            isProjectile = isProjectileAsByte,
            maskLayers = data.maskLayers
        });
    }

    /// <summary>
    /// Same fireball visual as SpawnFireballHit but with no terrain hole and no sound; the radius
    /// grows linearly, duration 2 giving 3, and isProjectile and maskLayers are left at their
    /// defaults.
    /// </summary>
    public static void SpawnShipPlayerHit(BlastSpawnData data)
    {
        GameSettings settings = CRBootstrap.Settings;

        GameObject hitEffect = settings.FireballHitPrefab;
        var visual = UnityEngine.Object.Instantiate(hitEffect, data.position, Quaternion.LookRotation(Vector3.forward, data.direction));
        visual.GetComponent<FireballHitVisuals>().SetColor(data.color);

        visual.transform.position = data.position;
        visual.SetActive(true);

        //This is a spherical area that will push enemies, and damage them.
        PlayerAttackSpawnSystem.Attack(new PlayerAttackSpawnData
        {
            position = data.position,
            Radius = 1.5f * data.duration,
            Damage = data.Damage,
            direction = (Vector2)data.direction,
            originator = data.parent
        });
    }
}
