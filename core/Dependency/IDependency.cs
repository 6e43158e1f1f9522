namespace ELROLIN.Core.Dependency
{
    /// <summary>
    /// 依赖注入标记
    /// </summary>
    public interface IDependency
    {
    }
}
