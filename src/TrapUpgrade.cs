/*
 * Pairs a trap type and level with an attack value. Only its constructor fills it.
 */
namespace EllaLor
{
    [System.Serializable]
    public class TrapUpgrade
    {
        public TrapType trapType;
        public int level;        
        public int attack;        
        public TrapUpgrade(TrapType trapType, int level, int attack)
        {
            this.trapType = trapType;
            this.level = level;            
            this.attack = attack;
        }
    }
}
