/*
 * Sizes a UI bar's width in proportion to a stat: SetStat scales Width by Stat over MaxStat, so 25
 * of 100 gives 72 of 288.
 */
using UnityEngine;

public class StatBarUi : MonoBehaviour
{
    public RectTransform statBar;
    public float Stat = 50;
    public float MaxStat = 100;
    public float Width = 288f;
    public float Height = 28f;

    public void SetMaxStat(float maxStat)
    {
        MaxStat = maxStat;
    }

    public void SetStat(float stat)
    {
        Stat = stat;
        float scaledStatWidth = (Stat / MaxStat) * Width;
        statBar.sizeDelta = new Vector2(scaledStatWidth, Height);
    }
}
