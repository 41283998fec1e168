using UnityEngine;

/// <summary>Marks an int as a quest id, for the inspector to pick it from the quests.</summary>
public class QuestAttribute : PropertyAttribute
{
    public QuestAttribute()
    {
    }
}
