using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Game.Tests.Creatures;

namespace Game.Tests
{
    public class PowersTests : EngineTest
    {
        [Fact]
        public void J14_SwordHitReducesHealthAndKills()
        {
            CombatWorld();
            var hero = Barbarian(1, 1);
            var monster = SkeletonChicken(2, 1);
            SetSkills(monster, 0);
            Settle();
            var sword = hero.GetDefaultWeapon().PowerPrefabInstance;
            var result = monster.HealthRef.ReceiveDamageSource(sword, hero.AsMapObject);
            Assert.Equal(2, result.HealthLostAfterDamage);
            Assert.Equal(1, monster.HealthRef.Amount);
            monster.HealthRef.ReceiveDamageSource(sword, hero.AsMapObject);
            Settle();
            Assert.True(monster.HealthRef.IsDead);
            Assert.False(monster.gameObject.activeSelf);
            Assert.DoesNotContain(monster, Turns.Creatures);
            NoErrors();
        }
    }
}
