/*
 * The two kinds of pickup, Money being the default value.
 */
namespace TelraRio.PickUps
{
    public enum PickupType
    {
        Money,
        QuestItem
    }
}
