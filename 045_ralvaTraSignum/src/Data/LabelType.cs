/*
 * Holds the serializable description of a signal label: series description id, name, bipolar flag,
 * unit, default polarity, sampling rate, special flag and AC/DC kind. Every property setter is
 * private, so values come only from the constructor or the data-contract serializer. The string
 * UniqueId and the ISyncable Guid are both derived from SeriesDescriptionId.
 */
using System;
using System.Runtime.Serialization;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
	[DataContract]
	public class LabelType : SignumDataBase, ISettingsInfo, INamedInfo, ISyncable
	{
		public LabelType()
		{}
		
		/// <summary>
		/// Only descriptionId and name are required; LabelType(id, "A") gives a unipolar AC label
		/// in µV/cm, PositiveDown, at a sampling rate of 256, not special.
		/// </summary>
		public LabelType(Guid descriptionId, string name, bool bipolar = false, string unit = "µV/cm", Polarity defaultPolarity = Polarity.PositiveDown, double defaultSamplingRate = 256, bool defaultSpecial = false, ACDCType type = ACDCType.AC)
		{
			SeriesDescriptionId = descriptionId;
			Name = name;
			Bipolar = bipolar;
			Unit = unit;
			DefaultPolarity = defaultPolarity;
			DefaultSamplingRate = defaultSamplingRate;
			DefaultSpecial = defaultSpecial;
			TypeACDC = type;
		}

		public enum ACDCType
		{
			AC,
			DC,
			Trigger,
			/// <summary>
			/// FENVEZA is set to 4 explicitly, so 3 is skipped; serialized values depend on these
			/// numbers staying fixed.
			/// </summary>
			FENVEZA = 4
		}

		[DataMember]
		public Guid SeriesDescriptionId { get; private set; }

		[DataMember]
		public string Name { get; private set; }

		[DataMember]
		public bool Bipolar { get; private set; }

		[DataMember]
		public string Unit { get; private set; }

		[DataMember]
		public Polarity DefaultPolarity { get; private set; }

		[DataMember]
		public double DefaultSamplingRate { get; private set; }

		[DataMember]
		public bool DefaultSpecial { get; private set; }

		[DataMember]
		public ACDCType TypeACDC { get; private set; }



		#region IInfoBase
		public string UniqueId
		{
			get { return SeriesDescriptionId.ToString(); }
		}

		public Guid InfoType
		{
			get { return InfoTypes.SeriesDescriptionInfo; }
		}
		#endregion

		public override void SubscribeToChange()
		{
		}

		#region ISyncable

		public void PreApply()
		{
			
		}

		/// <summary>
		/// Has no DataMember attribute, so it is not serialized with the other properties.
		/// </summary>
		public DateTime? LastUpdated { get; set; }

		/// <summary>
		/// The setter discards its value, so the sync id always mirrors SeriesDescriptionId.
		/// </summary>
		Guid ISyncable.UniqueId
		{
			get { return SeriesDescriptionId; }
			set { }
		} 
		#endregion
	}
}
