namespace Utilities {

    /// <summary>
    /// Base of the static fronts. The library holds no platform code: the program that uses it
    /// sets ConcreteFactory to its platform implementation of T before calling the front.
    /// </summary>
    public abstract class UtilitiesAbstractFactory<T> {

        public static T ConcreteFactory { get; set; }
    }
}
