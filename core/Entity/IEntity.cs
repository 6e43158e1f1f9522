namespace ELROLIN.Core.Entity
{
    /// <summary>
    /// 实体标记
    /// </summary>
    public interface IEntity
    {
    }

    /// <summary>
    /// 带主键的实体
    /// </summary>
    public interface IEntity<TPrimaryKey>
    {
        TPrimaryKey Id { get; set; }
    }
}
