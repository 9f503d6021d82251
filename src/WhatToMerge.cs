/*
 * Flags choosing which parts are merged; All is 7.
 */
using System;

namespace FTM.Research
{
	[Flags]
	public enum WhatToMerge
	{
		None = 0,
		Facts = 1,
		Media = 2,
		Notes = 4,
		All = (Facts | Media | Notes)
	}
}
