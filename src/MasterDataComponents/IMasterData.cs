using System;
using System.Linq;
using VisuPress;
using VisuPress.Logging;

namespace MasterDataComponents
{
    /// <summary>
    /// Interface for Master Data functionalities <see cref="MasterDataBase"/>.
    /// </summary>
    public interface IMasterData
    {
        /// <summary>
        /// Version.
        /// </summary>
        double Version { get; }

        /// <summary>
        /// Id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// IsSelected (for multi select or box association).
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// MasterDataFoldername. Returns a Uri/Directory path, that would be used to serialize this to disk. For example: DrM01_XYZInc/PI/HumanTestA/HumanTestAData.xml. Pureley readonly. Calculated on loading.
        /// </summary>
        string DataFolderName { get; }

        /// <summary>
        /// MasterDataFolder Path. An absolut path, that is used to saved this to disk. Pureley readonly. Calculated on loading.
        /// </summary>
        string DataFolderPath { get; }

        /// <summary>
        /// Returns a display intendet string with mostly values from (and including) <see cref="MasterDataBase"/> down to the specific class implemented MasterDataBase. Create readonly. 
        /// <para>Example (may differ): What is used to list generic master data lists. (<see cref="DataItems"/>)</para>
        /// </summary>
        string MasterDataFullDisplayString { get; }

        /// <summary>
        /// Returns a simple display intendet <see cref="string"/> (readonly) with values from the specific class implemented MasterDataBase. 
        /// </summary>
        string MasterDataShortDisplayString { get; }

        /// <summary>
        /// Will be used to state the record file to open, when opening master data (start measurment -> open latest). Readwrite.
        /// </summary>
        string RecordFileToOpen { get; set; }
    }
}
