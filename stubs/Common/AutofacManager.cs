// Stand-in for the maker's shared library "Common" (no registry serves it).
using Autofac;

namespace Common;

/// <summary>
///     Autofac模块：按接口注册应用程序(Valrelio.*程序集)的*Service类
/// </summary>
public class AutofacManager : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterAssemblyTypes(AppDomain.CurrentDomain.GetAssemblies()
                                               .Where(a => a.GetName().Name!.StartsWith("Valrelio."))
                                               .ToArray())
               .Where(t => t.Name.EndsWith("Service"))
               .AsImplementedInterfaces();
    }
}
