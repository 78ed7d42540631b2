/*
 * Empty Mapster registration, so every mapping keeps Mapster's default name-based rules.
 */
using Mapster;

namespace Valrelio.ScheduledTaskSystem.Repository;

/// <summary>
///     Mapster映射注册(暂无自定义映射)
/// </summary>
public class MapperRegister : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
    }
}
