// Stand-in for the maker's native slide matching library (FeaturePtsLib.dll), written on OpenCV
// from its callers in src/FeaturePtsDLL.cs and src/SlideSyncAlgorithm.cs. It keeps ORB features
// of the slide images, reads frames of the rendered screen video, and finds which slide a frame
// shows: Hamming knn matches with a ratio test, a RANSAC homography and a sanity check of it.
// TryRegisterFrame keeps the registration (the slide's place in the frame) and writes the frame
// warped onto the slide.
#include <opencv2/opencv.hpp>
#include <cstring>
#include <string>

namespace {

struct Slide {
  cv::Mat grey;                        // the slide image as read
  cv::Size frame_size;                 // the features below are of the slide fitted into this size
  cv::Size size;                       // the fitted size
  std::vector<cv::KeyPoint> keypoints;
  cv::Mat descriptors;
};

struct Frame {
  cv::Mat colour, grey;
  std::vector<cv::KeyPoint> keypoints;
  cv::Mat descriptors;
};

std::vector<Slide> g_slides;
cv::VideoCapture g_video;
int g_next_frame = -1;
cv::Ptr<cv::ORB> g_orb = cv::ORB::create(1000);
cv::BFMatcher g_matcher(cv::NORM_HAMMING);
// The registration: which slide, and the homography from the fitted slide to the frame.
int g_reg_slide = -1;
cv::Mat g_reg_h;

const int kMinInliers = 25;

std::string ToPath(const char* p) {
  std::string s(p, strnlen(p, 512));
  for (char& c : s)
    if (c == '\\') c = '/';
  return s;
}

// Features of the slide scaled to fit the frame size, keeping its aspect ratio.
void Compute(Slide& s, cv::Size frame_size) {
  double k = std::min((double)frame_size.width / s.grey.cols, (double)frame_size.height / s.grey.rows);
  cv::Mat img;
  cv::resize(s.grey, img, cv::Size(std::max(1, cvRound(s.grey.cols * k)), std::max(1, cvRound(s.grey.rows * k))), 0, 0, cv::INTER_AREA);
  s.frame_size = frame_size;
  s.size = img.size();
  s.keypoints.clear();
  g_orb->detectAndCompute(img, cv::noArray(), s.keypoints, s.descriptors);
}

// Reads a frame at the analysis height and finds its features, within the registered slide area
// when there is a registration. Returns 0, -2 when the frame can't be read.
int ReadFrame(int index, int analysis_height, Frame& f) {
  if (!g_video.isOpened() || index < 0) return -2;
  if (index != g_next_frame) g_video.set(cv::CAP_PROP_POS_FRAMES, index);
  g_next_frame = index + 1;
  if (!g_video.read(f.colour) || f.colour.empty()) {
    g_next_frame = -1;
    return -2;
  }
  if (analysis_height > 0 && f.colour.rows != analysis_height)
    cv::resize(f.colour, f.colour, cv::Size(cvRound(f.colour.cols * (double)analysis_height / f.colour.rows), analysis_height),
               0, 0, cv::INTER_AREA);
  cv::cvtColor(f.colour, f.grey, cv::COLOR_BGR2GRAY);
  cv::Mat mask;
  if (!g_reg_h.empty()) {
    cv::Size2f z = g_slides[g_reg_slide].size;
    std::vector<cv::Point2f> c = {{0, 0}, {z.width, 0}, {z.width, z.height}, {0, z.height}};
    cv::perspectiveTransform(c, c, g_reg_h);
    std::vector<cv::Point> poly;
    cv::Point2f centre = (c[0] + c[1] + c[2] + c[3]) * 0.25f;
    for (const cv::Point2f& p : c) poly.push_back(centre + (p - centre) * 1.1f);  // a little margin
    mask = cv::Mat::zeros(f.grey.size(), CV_8U);
    cv::fillConvexPoly(mask, poly, cv::Scalar(255));
  }
  g_orb->detectAndCompute(f.grey, mask, f.keypoints, f.descriptors);
  return 0;
}

// RANSAC inliers of slide i against the frame (0 when the homography is not sane); h gets the
// homography from the fitted slide to the frame.
int Inliers(int i, const Frame& f, cv::Mat& h) {
  Slide& s = g_slides[i];
  if (s.frame_size != f.grey.size()) Compute(s, f.grey.size());
  if (f.descriptors.empty() || s.descriptors.empty()) return 0;
  std::vector<std::vector<cv::DMatch>> knn;  // knnMatch appends: a fresh vector each call
  g_matcher.knnMatch(f.descriptors, s.descriptors, knn, 2);
  std::vector<cv::Point2f> src, dst;
  for (const auto& m : knn)
    if (m.size() == 2 && m[0].distance < 0.75f * m[1].distance) {
      src.push_back(s.keypoints[m[0].trainIdx].pt);
      dst.push_back(f.keypoints[m[0].queryIdx].pt);
    }
  if (src.size() < 8) return 0;
  std::vector<uchar> inl;
  h = cv::findHomography(src, dst, cv::RANSAC, 5.0, inl);
  if (h.empty()) return 0;
  double det = h.at<double>(0, 0) * h.at<double>(1, 1) - h.at<double>(0, 1) * h.at<double>(1, 0);
  if (det < 0.01 || det > 100 || std::abs(h.at<double>(2, 0)) > 0.002 || std::abs(h.at<double>(2, 1)) > 0.002) return 0;
  return cv::countNonZero(inl);
}

// The slide of [first, first + count) the frame shows: enough inliers and clearly more than the
// runner-up. Returns -1 for none.
int BestSlide(const Frame& f, int first, int count, cv::Mat& h) {
  int best = -1, best_n = 0, second_n = 0;
  for (int i = std::max(0, first); i < std::min((int)g_slides.size(), first + count); ++i) {
    cv::Mat hi;
    int n = Inliers(i, f, hi);
    if (n > best_n) {
      second_n = best_n; best_n = n; best = i; h = hi;
    } else if (n > second_n) {
      second_n = n;
    }
  }
  return (best_n >= kMinInliers && best_n >= 2 * second_n) ? best : -1;
}

}  // namespace

extern "C" {

void ClearSlides() {
  g_slides.clear();
  g_reg_slide = -1;
  g_reg_h.release();
}

// Adds a slide; slides are numbered in the order added. 0, -1 when the image can't be read, -9
// when it has no features.
int GenerateFeaturePts(const char* image_path, int analysis_height) {
  Slide s;
  s.grey = cv::imread(ToPath(image_path), cv::IMREAD_GRAYSCALE);
  if (s.grey.empty()) return -1;
  int h = analysis_height > 0 ? analysis_height : s.grey.rows;
  Compute(s, cv::Size(s.grey.cols * h, h));  // fitted to the analysis height
  if (s.keypoints.empty()) return -9;
  g_slides.push_back(s);
  return 0;
}

int OpenVideoFile(const char* frame_path) {
  g_video.release();
  g_next_frame = -1;
  return g_video.open(ToPath(frame_path), cv::CAP_FFMPEG) ? 1 : 0;
}

void CloseVideoFile() {
  g_video.release();
  g_next_frame = -1;
}

void ResetModel() {
  g_reg_slide = -1;
  g_reg_h.release();
}

int TryRegisterFrame(int frame_index, int analysis_height, int first_slide_index, int search_length, const char* image_path) {
  if (g_slides.empty()) return -6;
  Frame f;
  cv::Mat saved_h = g_reg_h;
  g_reg_h.release();  // search the whole frame
  int err = ReadFrame(frame_index, analysis_height, f);
  g_reg_h = saved_h;
  if (err) return err;
  cv::Mat h;
  int slide = BestSlide(f, first_slide_index, search_length, h);
  if (slide < 0) return -1;
  g_reg_slide = slide;
  g_reg_h = h;
  cv::Mat registered;
  cv::warpPerspective(f.colour, registered, h.inv(), g_slides[slide].size);
  return cv::imwrite(ToPath(image_path), registered) ? slide : -5;
}

int MatchFrameToSlide(int frame_index, int current_slide_index, int analysis_height) {
  if (g_slides.empty()) return -6;
  Frame f;
  int err = ReadFrame(frame_index, analysis_height, f);
  if (err) return err;
  // The current slide first: kept without searching the others when it matches well (slides
  // sharing a template give a wrong slide some inliers, so a plain pass of kMinInliers is not enough).
  cv::Mat h;
  if (current_slide_index >= 0 && current_slide_index < (int)g_slides.size() &&
      Inliers(current_slide_index, f, h) >= 2 * kMinInliers)
    return current_slide_index;
  return BestSlide(f, 0, (int)g_slides.size(), h);
}

}  // extern "C"
