/// <summary>
/// How many wild cards of one type the player holds.
/// </summary>
public class Booster
{
    public WildCardType type;
    public int count;

    public Booster() { }

    public Booster(WildCardType type, int count)
    {
        this.type = type;
        this.count = count;
    }
}
