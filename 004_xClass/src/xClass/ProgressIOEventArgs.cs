/*
 * Holds one fixed snapshot of progress data for a single event. Every value is set once in the
 * constructor and is then read only through getters, so no handler can change what a later handler
 * sees.
 */
using System;

namespace xClass
{
	public class ProgressIOEventArgs : EventArgs
	{
		readonly int p;
		readonly int step;
		readonly bool newStep;
		readonly bool newProgress;
		readonly string vorgang;
		readonly int anzSteine;

		/// <summary>
		/// Arguments map to the fields in the order given, with no checks, so any integer or a null
		/// string is stored as is.
		/// </summary>
		public ProgressIOEventArgs(int p, int step, bool newStep, bool newProgress, string vorgang, int anzSteine)
		{
			this.p = p;
			this.step = step;
			this.newStep = newStep;
			this.newProgress = newProgress;
			this.vorgang = vorgang;
			this.anzSteine = anzSteine;
		}

		public int P
		{
			get { return p;}
		}

		public int Step
		{
			get { return step;}
		}

		public bool NewStep
		{
			get { return newStep;}
		}

		public bool NewProgress
		{
			get { return newProgress;}
		}

		public string Vorgang
		{
			get { return vorgang;}
		}

		public int AnzSteine
		{
			get { return anzSteine;}
		}
	}
}
