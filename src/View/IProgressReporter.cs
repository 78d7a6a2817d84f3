/*
 * Disposable progress sink: Title, ProgressText and Min are write-only, while Max and Progress can
 * be read back.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SOLVOVIO.View
{
	public interface IProgressReporter : IDisposable
	{
		string Title
		{
			set;
		}

		string ProgressText
		{
			set;
		}

		double Min
		{
			set;
		}

		double Max
		{
			get;
			set;
		}

		double Progress
		{
			get;
			set;
		}

		void Close();
	}

}
