namespace EllaLor
{
	/// <summary>
	/// A tower that is captured, not destroyed: when its life runs out it passes to the camp that
	/// dealt the last hit and starts again at full life.
	/// </summary>
	public class DomainTower : TowerComponent
	{
		public void DomainTowerTakeDamage(int damage, UnitThinker from, Camp fromCamp)
		{
			TakeDamage(damage, from);

			if (life == 0 && !dead && fromCamp != camp)
			{
				towerOp.camp = fromCamp.ToString();
				InitTower(sm.currentRoomData, towerData, mapNode, towerOp);
				towerOp.life = life;
			}
		}
	}
}
