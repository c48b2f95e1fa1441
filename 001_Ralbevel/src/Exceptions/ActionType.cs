namespace Ralbevel.Exceptions
{
    /// <summary>
    /// What the user is offered when a component is missing.
    /// </summary>
    public enum ActionType
    {
        OfferRepairAndOrUpdateFromBugreport
    }
}
