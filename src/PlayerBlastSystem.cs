/*
 * Moves and fires player blasts, and times out invincibility and dodge rolls. A blast not in a
 * battle follows its parent while the parent is Blasting. Once the parent is not, the blast
 * becomes a beam: spawn data is built from its length and facing, and the entity and GameObject
 * are destroyed. Invincible and DodgeRolling timers count down, and their components are removed
 * at zero. Beams are posted and their hits spawned only after all of this, so every fired beam is
 * handled within the same frame.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine.SocialPlatforms;
using Rewired;
using Unity.Rendering;
using SonicBloom.Koreo;
using Random = UnityEngine.Random;

public class PlayerBlastSystem : ComponentSystem
{
    [Inject] private Filter _data;
    [Inject] private BattlingFilter _battlers;
    [Inject] private MissingBattleGeometryFilter _toAdd;
    [Inject] private BattleCentroidFilter _toMove;
    [Inject] private BlastDeflectingFilter _deflect;
    [Inject] private InvincibilityCleanupFilter _uninvincible;
    [Inject] private DodgeCleanupFilter _undodge;

    struct Filter
    {
        public readonly int Length;

        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<PlayerBlast> Blasts;
        public SubtractiveComponent<BlastBattling> _battlers;
        public ComponentArray<BlastVisuals> Visuals;
    }
    
    struct BattlingFilter
    {
        public readonly int Length;

        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<PlayerBlast> Blasts;
        public ComponentDataArray<BlastBattling> Battles;
    }
    
    struct MissingBattleGeometryFilter
    {
        public readonly int Length;

        public EntityArray Entities;
        public ComponentArray<Transform> Transforms;
        public ComponentArray<BattleBlast> Blasts;
        public ComponentDataArray<BlastBattling> Battles;
        public SubtractiveComponent<BattleGeometry> Points;
    }
    
    struct BattleCentroidFilter
    {
        public readonly int Length;

        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentArray<Transform> Transforms;
        public ComponentDataArray<Position2D> Positions;
        public ComponentArray<BattleBlast> Blasts;
        public ComponentDataArray<BattleGeometry> Points;
        public ComponentDataArray<BlastBattling> Battles;
        public SubtractiveComponent<HitLocked> _locked;
    }

    struct BlastDeflectingFilter
    {
        public readonly int Length;
        public ComponentDataArray<Blasting> Blasters;
        public ComponentDataArray<PlayerInput> Inputs;
    }
    
    struct InvincibilityCleanupFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentDataArray<Invincible> Invincibles;
    }
    
    struct DodgeCleanupFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public GameObjectArray GameObjects;
        public ComponentDataArray<PlayerInput> CurrentInput;
        public ComponentDataArray<DodgeRolling> Dodgers;
    }

    protected override void OnUpdate()
    {
        var firedBlastSpawns = new List<BlastSpawnData>();
        var postBeamSpawns = new List<BlastSpawnData>();
        var manager = World.Active.GetOrCreateManager<EntityManager>();
        for (int i = 0; i < _data.Length; i++)
        {
            Entity parent = _data.Blasts[i].parent;
            // While the parent is Blasting, the blast only tracks it and fires nothing.
            if (manager.HasComponent<Blasting>(parent)) //non-battling projectile
            {
                var data = manager.GetComponentData<Blasting>(parent);
                var pos = manager.GetComponentData<Position2D>(parent);
                
                _data.GameObjects[i].transform.up = (Vector3) data.direction;
                // Placed one direction step ahead of the parent, at z 5. For example, parent (2,3)
                // with direction (1,0) gives (3,3,5).
                _data.GameObjects[i].transform.position = (Vector3)((Vector2)pos.Value + data.direction) + Vector3.forward * 5;
                continue;
            }
            // A visual dist of 0.5 makes a beam 15 long, whose centre is 7.5 along the blast's up
            // axis from its position. The value 15 is also used as the duration.
            float dist = _data.Visuals[i].dist * 30f;
            Vector3 bp = _data.Transforms[i].position;
            Vector3 orientation = _data.Transforms[i].up;
            Vector3 actualBeamPosition = bp + orientation * dist * 0.5f;
            // The beam direction is up turned 90 degrees counterclockwise, so up (0,1) gives
            // (-1,0). The z component is dropped in the Vector2 conversion.
            var spawnData = new BlastSpawnData
            {
                position = actualBeamPosition,
                direction  = Vector2.Perpendicular(orientation),
                duration = dist,
                color = _data.Visuals[i].color,
                parent = parent,
                Damage = 100f
            };
            postBeamSpawns.Add(spawnData);
            firedBlastSpawns.Add(spawnData);
            // Entity removal is deferred, and the GameObject goes after a tenth of this frame's
            // delta time.
            PostUpdateCommands.DestroyEntity(_data.Entities[i]);
            Object.Destroy(_data.GameObjects[i], Time.deltaTime * 0.1f);

        }
        
        for (int i = 0; i < _uninvincible.Length; i++)
        {
            var invincible = _uninvincible.Invincibles[i];
            invincible.TTL -= Time.deltaTime;
            // While time remains, the object sits on layer 2, Unity's built-in Ignore Raycast
            // layer. Layer 0, Default, is restored once TTL reaches 0.
            if (invincible.TTL <= 0f)
            {
                _uninvincible.GameObjects[i].layer = 0;
                PostUpdateCommands.RemoveComponent<Invincible>(_uninvincible.Entities[i]);
            }
            else
                _uninvincible.GameObjects[i].layer = 2;
            // Invincibles hands out a copy, so the reduced TTL must be written back. Removal is
            // only queued, so this write still reaches the component.
            _uninvincible.Invincibles[i] = invincible;
            
        }
        
        for (int i = 0; i < _undodge.Length; i++)
        {
            var dodge = _undodge.Dodgers[i];
            dodge.TTL -= Time.deltaTime;
            var input = _undodge.CurrentInput[i];
            // Time drains twice as fast when jump is not held, so a TTL of 0.4 lasts 0.4 s while
            // held but 0.2 s once released.
            if (input.jumpButtonState.state != PlayerInput.ButtonState.State.Held)
                dodge.TTL -= Time.deltaTime;

            if (dodge.TTL <= 0f)
                PostUpdateCommands.RemoveComponent<DodgeRolling>(_undodge.Entities[i]);
            _undodge.Dodgers[i] = dodge;
            
        }

        // Both lists hold the same entries, so every beam is posted before any of their hits is
        // spawned.
        foreach (var bs in postBeamSpawns)
        {
            BlastSpawnSystem.PostBeam(bs);
        }

        // Each fired beam's attack, at the beam's centre.
        foreach (var blastSpawn in firedBlastSpawns)
        {
            GroundHitSpawnSystem.SpawnFireballHit(blastSpawn);
        }
    }
}
