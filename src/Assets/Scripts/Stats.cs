/// <summary>
/// Holds five integer stats that start at 50 with bounds 0 and 100, and reports whether any stat
/// has hit a bound along with their mean.
/// </summary>
public class Stats
{
    public int fortune;
    public int health;
    public int respect;
    public int faith;
    public int military;
    public int minStat = 0;
    public int maxStat = 100;

    public Stats()
    {
        fortune = 50;
        health = 50;
        respect = 50;
        faith = 50;
        military = 50;
    }

    // 1 if any stat reached the maximum, -1 if any stat reached the minimum, 0 otherwise
    public int StatOverflows()
    {
        // The maximum is checked first, so one stat at 100 and another at 0 gives 1.
        if (fortune >= maxStat || health >= maxStat || respect >= maxStat || faith >= maxStat || military >= maxStat)
        {
            return 1;
        }
        if (fortune <= minStat || health <= minStat || respect <= minStat || faith <= minStat || military <= minStat)
        {
            return -1;
        }
        return 0;
    }

    public float AverageStat()
    {
        // Dividing by 5f keeps the fraction: 50, 50, 50, 50 and 51 give 50.2.
        return (fortune + health + respect + faith + military) / 5f;
    }
}
