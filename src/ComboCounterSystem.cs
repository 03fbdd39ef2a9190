/*
 * Keeps combo counts for attackers. It runs after PlayerAttackingSystem so that it sees this
 * frame's AttackLanded data. It adds a ComboCounter to each Stamina entity that lacks one, counts
 * down each ComboCounterComponent's DecayTimer, and, for each landed unblocked attack, raises the
 * attacker's combo and moves it to the hit point.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;

[UpdateAfter(typeof(PlayerAttackingSystem))]
public class ComboCounterSystem : ComponentSystem
{
    [Inject] private MissingFilter _missing;
    [Inject] private DecayFilter _decaying;
    [Inject] private LandedAttackFilter _landed;

    private struct MissingFilter
    {
        public readonly int Length;
        public EntityArray Entities;
        public ComponentDataArray<Stamina> Stamina;
        public SubtractiveComponent<ComboCounter> _missing;
    }

    private struct DecayFilter
    {
        public readonly int Length;
        public ComponentArray<ComboCounterComponent> Combo;
    }

    private struct LandedAttackFilter
    {
        public readonly int Length;
        public ComponentDataArray<Stamina> Staminas;
        public ComponentDataArray<AttackLanded> Attacks;
        public SubtractiveComponent<Blocking> _blockers;
    }
    
    protected override void OnUpdate()
    {
        float dt = Time.deltaTime;
        float decayTime = 1f; //one second
        var manager = World.Active.GetOrCreateManager<EntityManager>();
        var soundedAttackers = new List<Entity>();
        for (int i = 0; i < _missing.Length; i++)
        {
            // Deferred through PostUpdateCommands, so the new component appears only after this
            // update.
            PostUpdateCommands.AddComponent(_missing.Entities[i], new ComboCounter { Value = 0, DecayTimer = decayTime});
        }
        
        for (int i = 0; i < _decaying.Length; i++)
        {
            var combo = _decaying.Combo[i];
        
            // Once the timer runs out, Value drops to 0 and the timer restarts at 0.3 s. Value is
            // therefore zeroed again every 0.3 s until a hit refreshes it.
            if ((combo.DecayTimer -= dt) <= 0f)
            {
                combo.DecayTimer = 0.3f; // rapid decay hopefully
                combo.Value = 0;
            }
        }

        for (int i = 0; i < _landed.Length; i++)
        {
            if(!manager.Exists(_landed.Attacks[i].attacker) || !manager.HasComponent<ComboCounterComponent>(_landed.Attacks[i].attacker))
                continue;
            var combo = manager.GetComponentObject<ComboCounterComponent>(_landed.Attacks[i].attacker);
            combo.Value+= 1;
            combo.DecayTimer = decayTime;
            combo.SetPosition(_landed.Attacks[i].point);
            // Two hits by one attacker in one frame add 2 but play only one sound. The sound is
            // given the stamina of the entity that was hit, not the attacker's.
            if (!soundedAttackers.Contains(_landed.Attacks[i].attacker))
            {
                var s = _landed.Staminas[i];
                CRBootstrap.Settings.PlayHitSound(s.currentStamina);
                soundedAttackers.Add(_landed.Attacks[i].attacker);
            }
        }
       
    }
}
