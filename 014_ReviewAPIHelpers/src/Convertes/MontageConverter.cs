/*
 * Translates montages between the gRPC message shape and the Signum domain model, in both
 * directions. The inbound path hands each trace to TraceConverter together with the channel
 * control that supplies fallback values, while the outbound path maps traces back without it. Both
 * directions return null for a null input.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Signum.Config.Data;
using ralvaTra.Signum.Data;
using ralvaTra.Signum.Data.DisplayTypes;
using ReviewAPI.Data;
using AllChannelControl = ReviewAPI.Data.AllChannelControl;
using ReviewAPI.Helpers.Extensions;

namespace ReviewAPI.Helpers.Convertes
{
    public static class MontageConverter
    {
        public static Montage GrpcToSignumModel(RevMontage revMontage, AllChannelControl allChannelControl)
        {
            if (revMontage == null)
            {
                return null;
            }

            var traces = revMontage
                .Traces
                .Select(trace => TraceConverter.GrpcToSignumModel(trace, allChannelControl))
                .ToArray();

            // An empty or null id produces a freshly generated Guid, so each conversion of an
            // id-less montage gets a different id. A non-empty id that is not a valid Guid throws.
            var montageId = string.IsNullOrEmpty(revMontage.MontageId) ? Guid.NewGuid() : new Guid(revMontage.MontageId);
            // Unlike the montage id, a missing or unparsable display id does not throw; it falls
            // back to the review montage type id.
            var displayid = Guid.TryParse(revMontage.DisplayId, out var guid) ? guid : ContextTypes.MontageTypeId.ReviewMontage;

            // Every permitted group id must parse as a Guid, or Guid.Parse throws.
            return new Montage(revMontage.Name, montageId, displayid, traces, revMontage.Index, revMontage.PermittedUserGroupIds.Select(Guid.Parse))
            {
                LastUpdated = LongExtensions.TicksToDateTime(revMontage.LastUpdatedTicks),
                UserId = StringExtensions.ToNullableGuid(revMontage.UserId),
            };
        }

        public static RevMontage SignumModelToGrpc(Montage dbMontage)
        {
            if (dbMontage == null)
            {
                return null;
            }

            var revMontage = new RevMontage
            {
                MontageId = dbMontage.MontageId.ToString(),
                Name = dbMontage.Name,
                DisplayId = dbMontage.DisplayId.ToString(),
                Index = dbMontage.Index,
                LastUpdatedTicks = dbMontage.LastUpdated?.Ticks,
                UserId = dbMontage.UserId?.ToString(),
            };

            // Null collections on the model become empty lists, so the message's repeated fields
            // stay empty instead of the call failing.
            revMontage.Traces.Add(dbMontage.Traces?.Select(TraceConverter.SignumModelToGrpc).ToList() ?? new List<RevMontageTrace>());
            revMontage.PermittedUserGroupIds.Add(dbMontage.PermittedUserGroupIds?.Select(x => x.ToString()) ?? new List<string>());

            return revMontage;
        }
    }
}
