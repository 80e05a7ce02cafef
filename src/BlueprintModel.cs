/*
 * Defines a blueprint item with no fields of its own; the constructor only passes its arguments to
 * the base item with the type fixed to blueprint.
 */
using System;

namespace EllaLor
{
    [Serializable]
    public class BlueprintModel : ItemModel
    {
        public BlueprintModel() { }

        public BlueprintModel(
            string itemId, string name, string description, string icon,
            ItemQuality itemQuality, bool isStackable, bool isCraftable)
            : base(itemId, name, description, icon, ItemType.blueprint, itemQuality, isStackable, isCraftable)
        {
        }
    }
}
