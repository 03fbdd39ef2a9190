/*
 * Resolves every pending attack and grab entity within one frame, then destroys it. For each
 * attack, a circle overlap collects colliders that carry a GameObjectEntity. Each target with
 * Stamina gets its own AttackLanded, while among targets without Stamina only the nearest one gets
 * one. Each grab then tries to put a ThrowLanded on one Stamina-bearing target. The shared hitEnts
 * list keeps any entity already hit this frame from being hit again by a later attack or grab. All
 * changes go through PostUpdateCommands, so they take effect only after OnUpdate returns.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerAttackCleanupSystem : ComponentSystem
{
    /// <summary>
    /// Matches every entity carrying a PlayerAttack; Entities and Attacks are parallel arrays read
    /// with the same index i.
    /// </summary>
    struct Filter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<PlayerAttack> Attacks;
    }

    [Inject] private Filter _data;

    /// <summary>
    /// Matches every entity carrying a PlayerGrab, with the same parallel-array indexing as Filter.
    /// </summary>
    struct GrabFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<PlayerGrab> Grabs;
    }
    
    [Inject] private GrabFilter _grabs;
    protected override void OnUpdate()
    {
        
        // Shared by the attack loop and the grab loop, so a target recorded by any attack is
        // skipped by every later attack and grab in this frame.
        var hitEnts = new List<Entity>();
        var groundSpawns = new List<GroundHitSpawnData>();
        var manager = World.Active.GetOrCreateManager<EntityManager>();
        // Every attack and grab entity is added here whether or not it hit anything, so each lives
        // for exactly one pass of this system.
        List<Entity> entsToRemove = new List<Entity>();
        for (int i = 0; i < _data.Length; i++)
        {
            var attack = _data.Attacks[i];
            var found = Physics2D.OverlapCircleAll(attack.Position, attack.Radius, attack.MaskLayers);
            var shouldSpawnGround = false;
            // Starting at infinity makes the first target without Stamina always become
            // closestEntity.
            var distance = Mathf.Infinity;
            var closestEntity = new Entity();
            Vector2 dir = attack.direction;
            foreach (var col in found)
            {
                var goEntity = col.gameObject.GetComponent<GameObjectEntity>();
                if (goEntity != null)
                {
                    // Skips entities that no longer exist, the attack's owner, and the attack
                    // entity itself if its own collider was found.
                    if(!manager.Exists(goEntity.Entity) || goEntity.Entity == attack.owner || goEntity.Entity == _data.Entities[i])
                        continue;
                    
                    // A target that already carries AttackLanded is passed over entirely.
                    if (manager.HasComponent<AttackLanded>(goEntity.Entity) == false)
                    {
                        if(hitEnts.Contains(goEntity.Entity))
                            continue;

                        var hasStamina = manager.HasComponent<Stamina>(goEntity.Entity);
                        
                        hitEnts.Add(goEntity.Entity);
                        // Fighters with Stamina are hit one by one. The AttackLanded is queued
                        // only while the owner still exists, but the target stays in hitEnts
                        // either way, and direction is the reversed attack direction.
                        if (hasStamina)
                        {
                            if(manager.Exists(attack.owner))
                                PostUpdateCommands.AddComponent(goEntity.Entity, new AttackLanded()
                                {
                                    direction = -dir.normalized,
                                    point = (Vector2)attack.Position,
                                    LastHit = Time.time,
                                    HitAt = Time.time,
                                    AttackStrength = attack.Damage, attacker = attack.owner, isProjectile = attack.isProjectile
                                });
                            
                            continue;
                        }

                        // Only the nearest target without Stamina is kept: candidates at 0.8 and
                        // 0.3 units leave the one at 0.3 as closestEntity.
                        var newDistance = Vector2.Distance(attack.Position, col.transform.position);
                        shouldSpawnGround = true;
                        if (newDistance < distance)
                        {
                            distance = newDistance;
                            closestEntity = goEntity.Entity;
                        }
                    }
                }
            }

            // shouldSpawnGround is set only in the branch that also assigns closestEntity, so the
            // default Entity is never targeted here.
            if (shouldSpawnGround)
            {
                PostUpdateCommands.AddComponent(closestEntity, new AttackLanded()
                {
                    direction = -dir.normalized,
                    LastHit = Time.time,
                    HitAt = Time.time,
                    AttackStrength = attack.Damage,
                    point = (Vector2)attack.Position, attacker = attack.owner, isProjectile = attack.isProjectile
                });
            }
            entsToRemove.Add(_data.Entities[i]);
        }

        // Grabs run after all attacks, so an entity hit by an attack this frame cannot also be
        // grabbed.
        for (int i = 0; i < _grabs.Length; i++)
        {
            var grab = _grabs.Grabs[i];
            var found = Physics2D.OverlapCircleAll(grab.Position, grab.Radius, grab.MaskLayers);
            var grabLanded = false;
            var dir = Vector2.zero;
            foreach (var col in found)
            {
                var goEntity = col.gameObject.GetComponent<GameObjectEntity>();
                
                // Once grabLanded is true, every remaining collider is ignored, so each grab
                // catches at most one target.
                if (grabLanded == false && goEntity != null)
                {
                    // Only existing entities with Stamina can be grabbed, and never the grab's
                    // owner or the grab entity itself.
                    if(!manager.Exists(goEntity.Entity) || goEntity.Entity == grab.owner || goEntity.Entity == _grabs.Entities[i] || manager.HasComponent<Stamina>(goEntity.Entity) == false)
                        continue;
                    
                    // Targets already thrown or staggered, and targets that are grabbing, are
                    // passed over.
                    if (manager.HasComponent<ThrowLanded>(goEntity.Entity) == false && manager.HasComponent<Staggered>(goEntity.Entity) == false)
                    {
                        if(hitEnts.Contains(goEntity.Entity))
                            continue;
                        
                        if(manager.HasComponent<Grabbing>(goEntity.Entity))
                            continue;

                        // dir points from the target toward the grab centre. The debug line shows
                        // it for one second.
                        dir = (grab.Position - col.transform.position).normalized;
                        
                        Debug.DrawLine(grab.Position, grab.Position + (Vector3)dir * 3f, Color.red, 1f);
                        
                        hitEnts.Add(goEntity.Entity);

                            PostUpdateCommands.AddComponent(goEntity.Entity, new ThrowLanded()
                            {
                                direction = dir.normalized,
                                LastHit = Time.time,
                                HitAt = Time.time,
                                AttackStrength = grab.Damage, attacker = grab.owner
                            });
                            grabLanded = true;
                    }
                }
            }

            entsToRemove.Add(_grabs.Entities[i]);
        }

        foreach (var groundData in groundSpawns)
        {
            GroundHitSpawnSystem.SpawnGroundHit(groundData);
        }

        // Destruction is queued last, in the same command buffer as the hit components.
        foreach (var ent in entsToRemove)
        {
            PostUpdateCommands.DestroyEntity(ent);
        }
    }
}
