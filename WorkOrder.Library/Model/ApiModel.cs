/*
 * Holds an API error reply (error code and description) and a callback result holder.
 * IsTokenExpired checks the error code, and ToString turns the error back into JSON only when a
 * code is set. Cast deserializes that JSON as another type.
 */
using Newtonsoft.Json;
using jalneRo;
using System;
using System.Runtime.Serialization;

namespace WorkOrder.Model
{
	[DataContract]
	public class ApiModel
	{
		[DataMember(Name = "error")]
		public string ErrorType { get; set; }

		[DataMember(Name = "error_description")]
		public string ErrorMessage { get; set; }

		public bool IsTokenExpired
		{
			get
			{
				// The emptiness check runs first so that a missing code counts as not expired and
				// Equals is never called on null. The match is case-sensitive, so "Invalid_Grant"
				// does not count.
				if (ErrorType.IsEmpty())
					return false;
				return ErrorType.Equals("invalid_grant");
			}
		}

		public override string ToString()
		{
			if (!ErrorType.IsEmpty())
			{
				return JsonConvert.SerializeObject(this);
			}
			return "";
		}

		public T Cast<T>() => JsonConvert.DeserializeObject<T>(ToString());
	}

	public class ApiCallback
	{
		public bool IsError => State == ApiState.Error;
		public string ErrorMessage { get; set; }
		public ApiState State { get; }
		public Object Result { get; set; }

		public ApiCallback() : this(ApiState.Start)
		{
		}

		public ApiCallback(ApiState state)
		{
			this.State = state;
		}
	}
}
