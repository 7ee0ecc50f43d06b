using System;
using Newtonsoft.Json;
namespace Tea.Net
{
    /// <summary>
    /// 本类定义了 Action 回调
    /// 用于将函数作为参数传入另外的类进行回调使用
    /// </summary>
    public delegate void Action();
}
