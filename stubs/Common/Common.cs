// Stand-in for the maker's shared library "Common" (no registry serves it).
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

using Mapster;

using MapsterMapper;

using Microsoft.Extensions.DependencyInjection;

using Model.Config;

using SqlSugar;

namespace Model.Config
{
    /// <summary>
    ///     数据库连接配置
    /// </summary>
    public class DatabaseConnection
    {
        public string DbName { get; set; } = string.Empty;

        public string ConnectionString { get; set; } = string.Empty;
    }
}

namespace Common.Database.SqlSugar
{
    public static class SqlSugarSetup
    {
        /// <summary>
        ///     以第一个数据库连接注册ISqlSugarClient(PostgreSQL)
        /// </summary>
        public static IServiceCollection AddSqlSugar(this IServiceCollection services,
                                                     List<DatabaseConnection> configs)
        {
            return services.AddSingleton<ISqlSugarClient>(new SqlSugarClient(configs[0].ConnectionString));
        }
    }
}

namespace Common.Extension
{
    public static class EnumExtension
    {
        /// <summary>
        ///     枚举的整数值
        /// </summary>
        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }
}

namespace Common.JsonConverters
{
    /// <summary>
    ///     按指定格式读写DateTime
    /// </summary>
    public class DateTimeConverter : JsonConverter<DateTime>
    {
        private readonly string _format;

        public DateTimeConverter(string format)
        {
            _format = format;
        }

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return DateTime.ParseExact(reader.GetString()!, _format, CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString(_format, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    ///     按指定格式读写DateTime?(null仍为null)
    /// </summary>
    public class NullableDateTimeConverter : JsonConverter<DateTime?>
    {
        private readonly DateTimeConverter _converter;

        public NullableDateTimeConverter(string format)
        {
            _converter = new DateTimeConverter(format);
        }

        public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return _converter.Read(ref reader, typeToConvert, options);
        }

        public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
        {
            _converter.Write(writer, value!.Value, options);
        }
    }
}

namespace Common.Mapster
{
    public static class MapsterSetup
    {
        /// <summary>
        ///     扫描程序集中的IRegister，注册TypeAdapterConfig与IMapper
        /// </summary>
        public static IServiceCollection AddMapster(this IServiceCollection services, Assembly assembly)
        {
            TypeAdapterConfig config = TypeAdapterConfig.GlobalSettings;
            config.Scan(assembly);

            return services.AddSingleton(config).AddSingleton<IMapper>(new Mapper(config));
        }
    }
}
