// Stand-in for fo-dicom's DicomTag, which no member of this plug-in calls: the type alone.
namespace Dicom
{
    public class DicomTag
    {
    }
}
