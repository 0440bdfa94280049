namespace Lordetro.Em2s.TimeSeries.PostgreSql.Scalar.Observed;

/// <summary>
/// Cet objet est nécessaire pour pouvoir créer des tuples sur les comparaisons de clef primaire
/// qui est composée de deux valeurs.
/// </summary>
internal class TagPersistenceDto
{
    /// <summary>
    /// Only Name is set here; Value stays null until assigned, so comparisons on the two-part key
    /// must handle a missing Value.
    /// </summary>
    public TagPersistenceDto(string name)
    {
        // Stored as given, with no null or empty check.
        Name = name;
    }

    #region Propriétés publiques

    /// <summary>
    /// Propriété Name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Propriété Value
    /// </summary>
    public string Value { get; set; }

    #endregion
}
