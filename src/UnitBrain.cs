using UnityEngine;

namespace EllaLor {
	/// <summary>
	/// Unit behaviour lives in a shared asset, so per-unit state must be kept on the UnitThinker
	/// passed to each call, not in fields here.
	/// </summary>
	public abstract class UnitBrain : ScriptableObject {
        public int sight; // 길찾기에 사용할 시야
        public int itemSight = 2; // 아이템 발견 시야
        public UnitTurn rotationType; // 좌우대각을 보는 방식
        public bool isFloating; // 공중 부유 유닛

        public virtual void Initialize(UnitThinker unitThinker) {
        }

        public abstract void Think(UnitThinker unitThinker); // 유닛 판단

        public abstract Coroutine PeriodicalThink(UnitThinker unitThinker);

        public abstract void PlayerInput(UnitThinker unitThinker, TouchInput input);
	}
}
