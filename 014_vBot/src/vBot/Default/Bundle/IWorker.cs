#pragma warning disable CA1050
#pragma warning disable CA1416
#pragma warning disable CA2211
#pragma warning disable CA1806
#pragma warning disable CA1822

namespace vBot.Default.Bundle
{
	/// <summary>
	/// Internal, so only types in this assembly can implement it.
	/// </summary>
	internal interface IWorker
	{
		void Invoke();

		void Refresh();

		void Stop();
	}
}
