/*
 * Serializable pairing of two named, typed statistics with a rule for comparing them, such as
 * equality, ordering or a summed threshold.
 */
using UnityEngine;


[System.Serializable]
public class StatisticRulePair
{
    public enum RULE
    {
        EQUAL,
        NOTEQUAL,
        GREATER_THAN,
        LESS_THAN,
        GREATER_THAN_EQUALTO,
        LESS_THAN_EQUALTO,
        SUM_GREATER_EQUALTO
    }

    public Statistics.STAT_TYPE valAType;

    public string valAName;
    
    public RULE rule;

    public Statistics.STAT_TYPE valBType;

    public string valBName;
}
