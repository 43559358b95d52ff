/*
 * Translates all-channel control settings between the gRPC message and the Signum model. The
 * message holds separate high-pass, low-pass and notch values, which become a filter array on the
 * way in. On the way out, the filter array is read back into those separate values.
 */
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Data;
using GrpcData = ReviewAPI.Data;

namespace ReviewAPI.Helpers.Convertes
{
    public static class AllChannelControlConverter
    {
        public static AllChannelControl GrpcToSignumModel(GrpcData.AllChannelControl grpcAcc)
        {
            if (grpcAcc == null)
            {
                return null;
            }
            // FilterBuilder turns the three filter settings and the notch frequency into the
            // model's filter list; which entries it emits for each setting is decided inside the
            // builder.
            IList<Filter> filters = FilterBuilder.Create
                                                 .HighPass(grpcAcc.HighPass)
                                                 .LowPass(grpcAcc.LowPass)
                                                 .Notch(grpcAcc.Notch)
                                                 .NotchFrequency(grpcAcc.NotchFrequency)
                                                 .Build();
            // NotchFrequency is set on the model directly as well as being handed to the builder,
            // and the reverse conversion reads it from this property rather than from the filters.
            return new AllChannelControl(grpcAcc.Sensitivity, grpcAcc.Deflection, filters.ToArray())
            {
                NotchFrequency = grpcAcc.NotchFrequency
            };
        }

        public static GrpcData.AllChannelControl SignumModelToGrpc(AllChannelControl dbAcc)
        {
            if (dbAcc == null)
            {
                return null;
            }
            // Each model filter is copied by type id and lower and upper bound into a list. The
            // GetNotch, GetHighPass and GetLowPass lookups below then read the three message
            // values from that one list.
            List<Filter> filters = dbAcc.Filters.Select(x => new Filter(x.FilterTypeId, x.Lower, x.Upper)).ToList();
            return new GrpcData.AllChannelControl
            {
                Sensitivity    = dbAcc.Sensitivity,
                Deflection     = dbAcc.Deflection,
                NotchFrequency = dbAcc.NotchFrequency,
                Notch          = filters.GetNotch(),
                HighPass       = filters.GetHighPass(),
                LowPass        = filters.GetLowPass()
            };
        }
    }
}
