using System;
using System.Linq;
using System.Collections.Generic;
using ralvaTra.Patient.Extensions;
using System.Runtime.Serialization;
using log4net;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Impedance collection with timestamps (IInfoBase)
    /// Here due to need of access to ImpedanceResults
    /// </summary>
    [DataContract]
    public class ContinuousImpedanceCollection : ACollectionBase<ContinuousImpedanceResults>, IInfoBase
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ContinuousImpedanceCollection));
        private Guid _uniqueId = Guid.NewGuid();

        // 정상적인 생성자
        public ContinuousImpedanceCollection()
        {
        }

        // 리스트를 매개변수로 받는 생성자
        public ContinuousImpedanceCollection(IEnumerable<ContinuousImpedanceResults> impedance)
        {
            // Items are appended in the given order. GetNextImpedanceResult and GetLast assume
            // this order is ascending in time.
            _elements.AddRange(impedance);  // 기존의 _elements에 리스트의 데이터를 추가
        }

        #region IInfoBase Members

        public Guid InfoType
        {
            get
            {
                return InfoTypes.ContinuousImpedanceInfo;
            }
        }

        public string UniqueId
        {
            get
            {
                return _uniqueId.ToString();
            }
        }

        /// <summary>
        /// Gets a collection as closest equal or greater than current impedance result 
        /// </summary>
        public ContinuousImpedanceResults GetNextImpedanceResult(DateTime currTime)
        {
            if (_elements == null || _elements.Count == 0) 
            {
                return null;
            }
            // Returns the first result at or after currTime. This is the closest one only if the
            // elements are sorted by time.
            var retVal = _elements.FirstOrDefault(r => r.GetTime() >= currTime);
            //returns last if none fits
            if (retVal == null)
            {
                // Past the last timestamp this returns the latest result, so null only ever comes
                // from an empty collection.
                return this.Last();
            }

            return retVal;
        }


        /// <summary>
        /// Gets last time stamp from ImpedanceResult collection. Returns DateTime.Min if no collection or no elements
        /// is created in that case
        /// </summary>
        public DateTime GetLast()
        {
            // MinValue marks an empty collection, since no real timestamp is expected there.
            DateTime retVal = DateTime.MinValue;
            if (_elements == null || _elements.Count == 0)
            {
                return retVal;
            }

            // Taken as the latest time on the assumption that elements are sorted ascending.
            retVal = _elements.Last().GetTime();
            return retVal;
        }
        #endregion IInfoBase Members

    }
}
