/*
 * Builds the song and image name lists at startup and registers itself through
 * LocationPointer.resourceLoader. Awake fills every list once, through PrepareMusic and then
 * PrepareImages. Only name strings are produced here; nothing loads the assets themselves.
 * GetImageNames picks one image list by an integer theme value.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Control
{
    public class ResourceLoader : MonoBehaviour
    {
        /// <summary>
        /// NonSerialized keeps Unity from saving or showing these lists, so their contents come
        /// only from the code run in Awake.
        /// </summary>
        [System.NonSerialized] public List<string> FolkSongNames = new List<string>();
        [System.NonSerialized] public List<string> JazzSongNames = new List<string>();
        [System.NonSerialized] public List<string> LatinSongNames = new List<string>();
        [System.NonSerialized] public List<string> RockSongNames = new List<string>();

        [System.NonSerialized] public List<string> FoodImages = new List<string>();
        [System.NonSerialized] public List<string> PlacesImages = new List<string>();
        [System.NonSerialized] public List<string> MachineImages = new List<string>();
        [System.NonSerialized] public List<string> NatureImages = new List<string>();
        [System.NonSerialized] public List<string> PeopleImages = new List<string>();
        [System.NonSerialized] public List<string> SportsImages = new List<string>();


        void Awake()
        {
            LocationPointer.resourceLoader = this;
            
            PrepareMusic();
            PrepareImages();
        }

        /// <summary>
        /// Song names are numbered from 0, so Folk_0 to Folk_9 gives 10 folk entries, followed by
        /// 12 jazz, 8 latin and 9 rock entries.
        /// </summary>
        void PrepareMusic ()
        {
            for (int i = 0; i <= 9; i++)
            {
                FolkSongNames.Add("Folk_" + i);

            }

             for (int i = 0; i <= 11; i++)
            {
                JazzSongNames.Add("Jazz_" + i);
            }

             for (int i = 0; i <= 7; i++)
            {
                LatinSongNames.Add("Latin_" + i);
            }

             for (int i = 0; i <= 8; i++)
            {
                RockSongNames.Add("Rock_" + i);
            }
        }


        /// <summary>
        /// The image list of an image type setting, 0 Food to 5 Sports; Food for a value outside them.
        /// </summary>
        public List<string> GetImageNames(int imageType)
        {
            // The values 0 to 5 follow the same order as the image-type keys in
            // Setting2StringGetter, where 0 is Food and 5 is Sports.
            switch (imageType)
            {
                case 1:
                    return PlacesImages;
                case 2:
                    return MachineImages;
                case 3:
                    return NatureImages;
                case 4:
                    return PeopleImages;
                case 5:
                    return SportsImages;
                default:
                    return FoodImages;
            }
        }

        /// <summary>
        /// Each image list gets 25 names built from the theme prefix, "_0" and an index from 1 to
        /// 25, so the first food entry is "Food_01".
        /// </summary>
        void PrepareImages ()
        {
            for (int i = 1; i <= 25; i++)
            {
                FoodImages.Add("Food_0" + i);
                PlacesImages.Add("Places_0" + i);
                MachineImages.Add("Machines_0" + i);
                NatureImages.Add("Nature_0" + i);
                PeopleImages.Add("People_0" + i);
                SportsImages.Add("Sports_0" + i);
            }
        }
    }
}
