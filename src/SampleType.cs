namespace Xenologist
{
    /// <summary>
    /// Sample indices 0 to 8 under the names SyringeBehaviour uses. Fungal is neutral, Osseous is
    /// glacial, Axiom is celestine and Celestine is perfected.
    /// </summary>
    enum SampleType
    {
        Fungal,
        Blazing,
        Overloading,
        Osseous,
        Mending,
        Malachite,
        Axiom,
        Celestine,
        Voidtouched
    }
}
