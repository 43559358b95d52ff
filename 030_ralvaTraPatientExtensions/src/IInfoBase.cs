/*
 * Common identity for info objects: a type Guid plus a unique string id.
 */
using System;

namespace ralvaTra.Patient.Extensions
{
	public interface IInfoBase
	{
		Guid InfoType { get; }
		string UniqueId { get; }
	}
}
