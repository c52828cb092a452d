/*
 * Copies native structures reached through IntPtr into managed Box, Boxa, Pix and Pixa values with
 * Marshal.PtrToStructure. The array helpers first read the container struct, then copy its n
 * element pointers out of its pointer array, and either return those pointers or dereference each
 * one into a Box.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnevio.Connector.Service.OCR
{
    internal class PixConvert
    {
        #region Public Members

        public static Box[] ToBoxes(IntPtr pBoxa)
        {
            Boxa boxa = ToBoxa(pBoxa);
            IntPtr[] pBoxes = new IntPtr[boxa.n];
            // Marshal.Copy reads n pointer-sized values starting at boxa.box, so n must not exceed
            // the native array's length; an n of zero gives an empty result.
            Marshal.Copy(boxa.box, pBoxes, 0, pBoxes.Length);

            Box[] boxes = new Box[pBoxes.Length];
            for (int i = 0; i < boxes.Length; i++)
                boxes[i] = ToBox(pBoxes[i]);
         
            return boxes;
        }

        public static IntPtr[] ToBoxesPtr(IntPtr pBoxa)
        {
            Boxa boxa = ToBoxa(pBoxa);
            IntPtr[] pBoxes = new IntPtr[boxa.n];
            Marshal.Copy(boxa.box, pBoxes, 0, pBoxes.Length);

            return pBoxes;
        }

        public static Box ToBox(IntPtr pBox)
        {
            return (Box)Marshal.PtrToStructure(pBox, typeof(Box));
        }

        public static Boxa ToBoxa(IntPtr pBoxa)
        {
            return (Boxa)Marshal.PtrToStructure(pBoxa, typeof(Boxa));
        }

        public static Pix ToPix(IntPtr pPix)
        {
            return (Pix)Marshal.PtrToStructure(pPix, typeof(Pix));
        }

        public static Pixa ToPixa(IntPtr pPixa)
        {
            return (Pixa)Marshal.PtrToStructure(pPixa, typeof(Pixa));
        }

        public static IntPtr[] ToPixesPtr(IntPtr pPixa)
        {
            Pixa pixa = ToPixa(pPixa);
            IntPtr[] pixInt = new IntPtr[pixa.n];
            Marshal.Copy(pixa.pix, pixInt, 0, pixInt.Length);

            return pixInt;
        }
        #endregion
    }
}
