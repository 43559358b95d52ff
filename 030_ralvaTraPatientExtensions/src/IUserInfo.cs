using System;

namespace ralvaTra.Patient.Extensions
{
	/// <summary>
	/// What membership checks need of a user: admins pass, others by their user groups.
	/// </summary>
	public interface IUserInfo
	{
		Guid Id { get; }
		bool Admin { get; }
		Guid[] UserGroupIds { get; }
	}
}
