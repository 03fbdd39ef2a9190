// Stand-in for Unity's job system (Unity.Jobs) and Unity.Collections' [ReadOnly]: a scheduled job runs every index at once.
namespace Unity.Jobs
{
	public interface IJobParallelFor
	{
		void Execute(int index);
	}

	public struct JobHandle { }

	public static class IJobParallelForExtensions
	{
		public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default(JobHandle))
			where T : struct, IJobParallelFor
		{
			for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
			return default(JobHandle);
		}
	}
}

namespace Unity.Collections
{
	[System.AttributeUsage(System.AttributeTargets.Field)]
	public class ReadOnlyAttribute : System.Attribute { }
}
