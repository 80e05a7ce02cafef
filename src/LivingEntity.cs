/*
 * Declares an Entity subclass whose constructor and Awake add no behavior of their own.
 */
using UnityEngine;

namespace EllaLor
{
    public class LivingEntity : Entity
    {
        public LivingEntity()
        {
        }

        void Awake()
        {
        }
    }
}
