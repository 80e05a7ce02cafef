/*
 * Holds a thing's id, its ThingType and whether it counts as an obstacle. It has no behaviour
 * beyond its constructor.
 */
namespace EllaLor
{
    [System.Serializable]
    public class ThingModel
    {
        public string thingId;
        public ThingType thingType;
        public bool isObstacle;
        public ThingModel(string thingId, ThingType thingType, bool isObstacle)
        {
            this.thingId = thingId;
            this.thingType = thingType;
            this.isObstacle = isObstacle;
        }
    }
}
