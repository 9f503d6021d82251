using TaldaTor.Shared.Interfaces;
using System.Drawing;

namespace FTM.Research
{
	/// <summary>
	/// Interface that models two pictures to be merged
	/// </summary>
	public interface IMergeImage
	{
		/// <summary>
		/// Gets the host media.
		/// </summary>
		/// <value>The host media.</value>
		IMedia HostMedia { get; }

		/// <summary>
		/// Gets the import media.
		/// </summary>
		/// <value>The import media.</value>
		IMedia ImportMedia { get; }

		/// <summary>
		/// Gets the flag.
		/// </summary>
		/// <value>The flag.</value>
		MergeFlag Flag { get; }

		/// <summary>
		/// Gets the host crop.
		/// </summary>
		/// <value>The host crop.</value>
		Rectangle HostCropRect { get; }
		 
		/// <summary>
		/// Gets the import crop.
		/// </summary>
		/// <value>The import crop.</value>
		Rectangle ImportCropRect { get; }
	}
}
