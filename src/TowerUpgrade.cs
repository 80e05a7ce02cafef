/*
 * A plain record that holds exp, life, attack and capacity alongside a tower type and level. Only
 * its constructor fills it.
 */
namespace EllaLor
{
    [System.Serializable]
    public class TowerUpgrade
    {
        public TowerType towerType;
        public int level;
        public int exp;
        public int life;
        public int attack;
        public int capacity;
        public TowerUpgrade(TowerType towerType, int level, int exp, int life, int attack, int capacity)
        {
            this.towerType = towerType;
            this.level = level;
            this.exp = exp;
            this.life = life;
            this.attack = attack;
            this.capacity = capacity;
        }
    }
}
