namespace WELRITRO.BL.Data.Mapping
{
    /// <summary>
    /// The second validation of an entered address: the address as entered is the candidate when
    /// it names a street, for the caller to geocode. Returns null otherwise, as the autocomplete
    /// handler's ValidateAddress does.
    /// </summary>
    public class AddressValidationHandler
    {
        public AddressValidatedEventArgs ValidateAddress(AddressValidateEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.street))
                return null;

            return new AddressValidatedEventArgs()
            {
                input = e.fullAddress,
                line1 = e.street,
                city = e.city,
                state = e.state
            };
        }
    }
}
