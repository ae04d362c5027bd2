using System;

/// <summary>
/// 动作阶段输出
/// </summary>
public sealed class IndexEventArgs : EventArgs
{
    /// <summary>
    /// Set only in the constructor, so every handler sees the same index.
    /// </summary>
    private readonly int _index;

    /// <summary>
    /// 动作阶段输出
    /// </summary>
    public IndexEventArgs(int index)
    {
        _index = index;
    }

    /// <summary>
    /// 获取索引
    /// </summary>
    public int GetIndex()
    {
        return _index;
    }
}
