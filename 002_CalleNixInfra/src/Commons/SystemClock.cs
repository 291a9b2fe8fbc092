/*
 * Supplies the current time through IClock as local time, not UTC.
 */
using System;

using CalleNix.Domain.Commons;

namespace CalleNix.Infra.Commons;

public class SystemClock : IClock
{
	public DateTime Now => DateTime.Now;
}
