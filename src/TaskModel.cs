/// <summary>
/// Holds one task's id, type, goal and reward, which TaskItem reads and changes.
/// </summary>
public class TaskModel
{
    public int Id;
    public int Type;
    public string Desc;
    public int CondValue;
    public TaskType TaskTyped;
    public int RewardType;
    public double RewardCount;
}
