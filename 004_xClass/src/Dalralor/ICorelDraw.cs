/*
 * Declares the contract that the events and calls go through. It raises one progress event and two
 * text events built on the handler types in XClass. It has mode-based shape counting and
 * optimisation, a setup call with two parallel groups of three doubles plus five flags and fill
 * settings, cancellation, and a type lookup.
 */
using System;
using xClass;

namespace xClass
{
	public interface ICorelDraw
	{
		event xClass.XClass.ProgressIOEventHandler setProgress;
		event xClass.XClass.TextIOEventHandler globAnzahlStepsChange;
		event xClass.XClass.TextIOEventHandler globAktualStepChange;

		int FoundShapes(int mode);
		void AppOptimation(int mode);

		void SetStrassSteine(	double durchmesserMM,
			double abstandEingabe,
			double grenzWinkel,

			double durchmesserMM2,
			double abstandEingabe2,
			double grenzWinkel2,

			bool check1,
			bool check2,
			bool check3,
			bool check4,
			bool check5,
			int fillpattern,
			decimal fillAngle,
			bool kontur);

		void Cancel();

		System.Type GetASMType();
	}
}
