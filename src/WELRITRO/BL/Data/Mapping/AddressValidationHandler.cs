using GMap.NET;
using GMap.NET.MapProviders;

namespace WELRITRO.BL.Data.Mapping
{
    /// <summary>
    /// The second validation of an entered address, by the geocoder alone: the address as entered
    /// is the candidate when the geocoder finds a point for it. Returns null otherwise, as the
    /// autocomplete handler's ValidateAddress does.
    /// </summary>
    public class AddressValidationHandler
    {
        public AddressValidatedEventArgs ValidateAddress(AddressValidateEventArgs e)
        {
            GeoCoderStatusCode status = GeoCoderStatusCode.Unknow;
            PointLatLng? point = GMapProviders.GoogleMap.GetPoint(e.fullAddress, out status);
            if (status != GeoCoderStatusCode.G_GEO_SUCCESS || !point.HasValue)
                return null;

            return new AddressValidatedEventArgs()
            {
                input = e.fullAddress,
                line1 = e.street,
                city = e.city,
                state = e.state,
                googleLatitude = point.Value.Lat,
                googleLongitude = point.Value.Lng
            };
        }
    }
}
