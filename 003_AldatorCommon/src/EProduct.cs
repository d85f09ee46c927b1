/*
 * Product enum whose last three names alias earlier values, plus an enum-item callback delegate.
 */
using System;

namespace Aldator.Common
{
	public enum EProduct
	{
		Contractor,
		Netbook,
		Mobile,
		Panic,
		Testing,
		Android,
		notSet,
		ProductConnect = notSet,
		ProductConnectMobile = Android,
		ConnectForAndroid = Android
	}

	public delegate void ProcessEnumItem(Enum aEnumItem);
}
