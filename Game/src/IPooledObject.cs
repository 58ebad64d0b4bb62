/// <summary>
/// An object that an object pool tells when it is created, taken out and given back.
/// </summary>
public interface IPooledObject
{
    void OnCreatedInPool();

    void OnTakedOutFromPool();

    void OnWillBeReturnedToPool();
}
