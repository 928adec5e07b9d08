/* Stand-in for ExpBitmap.dll (a native Windows library no registry serves): Tif2Bmp only,
 * reading the TIFF with libtiff and writing a 24-bit BMP that System.Drawing.Bitmap opens. */
#include <stdio.h>
#include <stdint.h>
#include <tiffio.h>

static void put32(unsigned char *p, uint32_t v)
{
    p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24;
}

/* 0: outFile holds the picture as a bitmap file; -1: inFile can't be read as a TIFF; -2: outFile can't be written */
int Tif2Bmp(const char *inFile, const char *outFile)
{
    TIFFSetErrorHandler(NULL);
    TIFFSetWarningHandler(NULL);
    TIFF *tif = TIFFOpen(inFile, "r");
    if (tif == NULL)
        return -1;
    uint32_t width = 0, height = 0;
    TIFFGetField(tif, TIFFTAG_IMAGEWIDTH, &width);
    TIFFGetField(tif, TIFFTAG_IMAGELENGTH, &height);
    uint32_t *raster = width && height ? _TIFFmalloc((tmsize_t)width * height * sizeof(uint32_t)) : NULL;
    int ok = raster != NULL && TIFFReadRGBAImageOriented(tif, width, height, raster, ORIENTATION_BOTLEFT, 0);
    TIFFClose(tif);
    if (!ok) {
        _TIFFfree(raster);
        return -1;
    }

    /* BMP rows run bottom to top, 3 bytes a pixel in B, G, R order, each row padded to 4 bytes */
    uint32_t stride = (width * 3 + 3) & ~3u;
    unsigned char header[54] = { 'B', 'M' };
    put32(header + 2, 54 + stride * height);
    put32(header + 10, 54);
    put32(header + 14, 40);
    put32(header + 18, width);
    put32(header + 22, height);
    header[26] = 1;
    header[28] = 24;
    put32(header + 34, stride * height);

    FILE *out = fopen(outFile, "wb");
    if (out == NULL) {
        _TIFFfree(raster);
        return -2;
    }
    fwrite(header, 1, sizeof header, out);
    unsigned char row[stride];
    for (uint32_t y = 0; y < height; y++) {
        uint32_t x;
        for (x = 0; x < width; x++) {
            uint32_t pixel = raster[y * width + x];
            row[x * 3] = TIFFGetB(pixel);
            row[x * 3 + 1] = TIFFGetG(pixel);
            row[x * 3 + 2] = TIFFGetR(pixel);
        }
        for (x *= 3; x < stride; x++)
            row[x] = 0;
        fwrite(row, 1, stride, out);
    }
    _TIFFfree(raster);
    return fclose(out) == 0 ? 0 : -2;
}
