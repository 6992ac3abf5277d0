/*
 * Completes when the city map's enemy spawn system reports no active attack waves.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MissionObjectiveDefeatAttackWave : MissionObjectiveBase
    {
        public MissionObjectiveDefeatAttackWave(ConfigEntity objectiveConfig) : base(objectiveConfig)
        {
            SetTexts();
        }

        public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
        {
            return SystemsManager.Instance.MapManager.CityMap.EnemySpawnSystem.CurrentActiveWaves == 0;
        }
    }
}
