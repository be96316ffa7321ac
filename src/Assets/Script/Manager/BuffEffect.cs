using System.Collections.Generic;

/// <summary>
/// 依狀態/技能類型分開的效果 (RevenueManager 的客人效果)
/// </summary>
public class BuffEffect {
    public Dictionary<int, float> addition;     // 類型 : 加的百分比
    public Dictionary<int, float> multiple;     // 類型 : 乘的倍數
}
