/// <summary>
/// A type that reads itself from and writes itself to a Config.
/// </summary>
public interface IConfigSerializable<T>
{
    T Deserialize(Config configSource);

    Config Serialize(Config configTarget = null);
}
