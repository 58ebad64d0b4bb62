/// <summary>
/// A cell's column (x) and row (y) on the field.
/// </summary>
public class PointXY
{
    public int x;
    public int y;

    public PointXY(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
