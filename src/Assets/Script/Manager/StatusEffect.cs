/// <summary>
/// 一個對象(BuffManager.GetID)身上的效果: 數值 * (100 + addition) / 100 * multiple
/// </summary>
public class StatusEffect {
    /// <summary>
    /// 沒有指定對象的效果 = BuffManager.GetID(0, 0)
    /// </summary>
    public const string TARGET_ALL = "0_0";

    public float addition = 0f;     // 加的百分比
    public float multiple = 1f;     // 乘的倍數
}
