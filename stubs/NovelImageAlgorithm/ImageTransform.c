/* Stand-in for the NovelImageAlgorithm library: ImageTransform of NovelImageAlgorithmd.dll. */
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#endif

/*
 * Maps each destination pixel back through the inverse of the row-major 3x3 matrix, about the centres of
 * both images, and takes the nearest source pixel; one outside the source gives 0.
 * imageType is the size of a pixel in bytes. Returns 0 for a bad argument or a matrix that has no inverse.
 */
EXPORT int ImageTransform(const void *srcImage, int srcWidth, int srcHeight, int imageType,
                          void *dstImage, int dstWidth, int dstHeight, const double *m)
{
    double inv[9], det;
    int x, y;
    if (!srcImage || !dstImage || !m || imageType <= 0)
        return 0;
    inv[0] = m[4] * m[8] - m[5] * m[7];
    inv[1] = m[2] * m[7] - m[1] * m[8];
    inv[2] = m[1] * m[5] - m[2] * m[4];
    inv[3] = m[5] * m[6] - m[3] * m[8];
    inv[4] = m[0] * m[8] - m[2] * m[6];
    inv[5] = m[2] * m[3] - m[0] * m[5];
    inv[6] = m[3] * m[7] - m[4] * m[6];
    inv[7] = m[1] * m[6] - m[0] * m[7];
    inv[8] = m[0] * m[4] - m[1] * m[3];
    det = m[0] * inv[0] + m[1] * inv[3] + m[2] * inv[6];
    if (det == 0)
        return 0;
    for (y = 0; y < dstHeight; y++)
    {
        for (x = 0; x < dstWidth; x++)
        {
            double dx = x - (dstWidth - 1) / 2.0, dy = y - (dstHeight - 1) / 2.0;
            double w = (inv[6] * dx + inv[7] * dy + inv[8]) / det;
            double sx = (inv[0] * dx + inv[1] * dy + inv[2]) / det / w + (srcWidth - 1) / 2.0;
            double sy = (inv[3] * dx + inv[4] * dy + inv[5]) / det / w + (srcHeight - 1) / 2.0;
            char *dst = (char *)dstImage + ((size_t)y * dstWidth + x) * imageType;
            if (w != 0 && sx > -0.5 && sx < srcWidth - 0.5 && sy > -0.5 && sy < srcHeight - 0.5)
                memcpy(dst, (const char *)srcImage + ((size_t)(int)(sy + 0.5) * srcWidth + (int)(sx + 0.5)) * imageType, imageType);
            else
                memset(dst, 0, imageType);
        }
    }
    return 1;
}
