/// <summary>
/// Update group for the charging and dashing systems.
/// </summary>
public class DashingGroup
{
}
