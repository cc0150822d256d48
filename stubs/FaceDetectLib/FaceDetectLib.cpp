// Stand-in for the maker's native face detection library (FaceDetectLib.dll), written on OpenCV
// from its callers in src/FaceDetectDLL.cs and src/FaceTrackingAlgo.cs. It reads frames of the
// rendered presenter video, finds faces with a Haar cascade, keeps a few presenter models (running
// mean of face size and position plus a small grey template), writes detection records and
// progress pictures, makes the spotlight masks, keeps a log file, and refuses the licence check.
#include <opencv2/opencv.hpp>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <functional>
#include <string>
#include <unistd.h>

namespace {

const int kNumModels = 4;
const int kTemplateSize = 24;

struct Model {
  float roi[4] = {0.f, 0.f, 1.f, 1.f};  // x, y, width, height as fractions of the frame
  int flags = 1;                         // 1 = learn from detections, 2 = debug overlay
  int count = 0;                         // detections learned from
  double mean_size = 0, mean_x = 0, mean_y = 0;  // size in pixels, centre as fractions
  cv::Mat templ;                         // kTemplateSize^2 grey, zero mean, unit norm, CV_32F
};

cv::CascadeClassifier g_cascade;
cv::VideoCapture g_video;
int g_next_frame = -1;
Model g_models[kNumModels];
int g_selected = 0;
std::ofstream g_log;

// Paths come in Windows form and NUL-terminated within the 512-byte buffer.
std::string ToPath(const char* p) {
  std::string s(p, strnlen(p, 512));
  for (char& c : s)
    if (c == '\\') c = '/';
  return s;
}

bool ReadFrame(int index, cv::Mat& frame) {
  if (!g_video.isOpened() || index < 0) return false;
  if (index != g_next_frame) g_video.set(cv::CAP_PROP_POS_FRAMES, index);
  g_next_frame = index + 1;
  if (g_video.read(frame) && !frame.empty()) return true;
  g_next_frame = -1;
  return false;
}

cv::Mat MakeTemplate(const cv::Mat& grey, const cv::Rect& r) {
  cv::Mat t;
  cv::resize(grey(r), t, cv::Size(kTemplateSize, kTemplateSize), 0, 0, cv::INTER_AREA);
  t.convertTo(t, CV_32F);
  t -= cv::mean(t)[0];
  double n = cv::norm(t);
  if (n > 1e-6) t /= n;
  return t;
}

// Similarity to the model, 0-100: normalised correlation of the grey templates.
double Similarity(const Model& m, const cv::Mat& t) {
  if (m.templ.empty()) return 0;
  return std::max(0.0, m.templ.dot(t)) * 100.0;
}

}  // namespace

extern "C" {

int OpenVideoFile(const char* frame_path) {
  g_video.release();
  g_next_frame = -1;
  return g_video.open(ToPath(frame_path), cv::CAP_FFMPEG) ? 1 : 0;
}

void CloseVideoFile() {
  g_video.release();
  g_next_frame = -1;
}

int InitCascade(const char* cascade_path) { return g_cascade.load(ToPath(cascade_path)) ? 1 : 0; }

int GetNumModels() { return kNumModels; }

void GetModelName(int model_id, char* name, int max_len) {
  if (max_len > 0) snprintf(name, max_len, "Model %d", model_id + 1);
}

int SelectModel(int model_id) {
  if (model_id < 0 || model_id >= kNumModels) return 0;
  g_selected = model_id;
  return 1;
}

void ResetModel() {
  Model& m = g_models[g_selected];
  m.count = 0;
  m.mean_size = m.mean_x = m.mean_y = 0;
  m.templ.release();
}

void SetDetectionParams(float roi_x, float roi_y, float roi_width, float roi_height, int flags) {
  Model& m = g_models[g_selected];
  m.roi[0] = roi_x; m.roi[1] = roi_y; m.roi[2] = roi_width; m.roi[3] = roi_height;
  m.flags = flags;
}

int FaceDetect(int frame_index, int model_ready, double min_object_size, const char* output_image_path,
               char* results, int max_results_len) {
  if (g_cascade.empty()) return -1;
  cv::Mat frame, grey;
  if (!ReadFrame(frame_index, frame)) return -2;
  Model& m = g_models[g_selected];
  cv::cvtColor(frame, grey, cv::COLOR_BGR2GRAY);

  cv::Rect roi(cvRound(m.roi[0] * frame.cols), cvRound(m.roi[1] * frame.rows),
               cvRound(m.roi[2] * frame.cols), cvRound(m.roi[3] * frame.rows));
  roi &= cv::Rect(0, 0, frame.cols, frame.rows);
  std::vector<cv::Rect> faces;
  int min_px = min_object_size > 0 ? cvRound(min_object_size) : std::max(20, frame.rows / 12);
  if (roi.width >= min_px && roi.height >= min_px)
    g_cascade.detectMultiScale(grey(roi), faces, 1.1, 3, 0, cv::Size(min_px, min_px));

  // The largest face while the model is empty or not yet ready, else the one most like the model.
  int best = -1;
  double best_score = -1, cormax = 0;
  cv::Mat best_templ;
  std::vector<double> scores;
  for (size_t i = 0; i < faces.size(); ++i) {
    faces[i] += roi.tl();
    cv::Mat t = MakeTemplate(grey, faces[i]);
    double sim = Similarity(m, t);
    scores.push_back(sim);
    double score = (model_ready && m.count > 0) ? sim : faces[i].area();
    if (score > best_score) {
      best_score = score; best = (int)i; cormax = sim; best_templ = t;
    }
  }

  double fx = 0, fy = 0, fw = 0, fh = 0;
  if (best >= 0) {
    const cv::Rect& f = faces[best];
    fx = (f.x + f.width * 0.5) / frame.cols;
    fy = (f.y + f.height * 0.5) / frame.rows;
    fw = (double)f.width / frame.cols;
    fh = (double)f.height / frame.rows;
    if (m.flags & 1) {
      ++m.count;
      double a = std::max(1.0 / m.count, 0.1);
      m.mean_size += a * (f.width - m.mean_size);
      m.mean_x += a * (fx - m.mean_x);
      m.mean_y += a * (fy - m.mean_y);
      if (m.templ.empty()) m.templ = best_templ.clone();
      else m.templ = m.templ * (1 - a) + best_templ * a;
      double n = cv::norm(m.templ);
      if (n > 1e-6) m.templ /= n;
    }
  }

  if (m.flags & 2) {
    cv::rectangle(frame, roi, cv::Scalar(255, 128, 0), 1);
    for (size_t i = 0; i < faces.size(); ++i) {
      cv::rectangle(frame, faces[i], cv::Scalar(0, 255, 255), 1);
      cv::putText(frame, cv::format("%.0f", scores[i]), faces[i].tl() + cv::Point(2, 12),
                  cv::FONT_HERSHEY_SIMPLEX, 0.4, cv::Scalar(0, 255, 255), 1);
    }
    cv::putText(frame, cv::format("model %d: %d learned, mean size %.1f", g_selected + 1, m.count, m.mean_size),
                cv::Point(4, frame.rows - 6), cv::FONT_HERSHEY_SIMPLEX, 0.4, cv::Scalar(255, 255, 255), 1);
  }
  if (best >= 0) cv::rectangle(frame, faces[best], cv::Scalar(0, 255, 0), 2);
  cv::imwrite(ToPath(output_image_path), frame);

  // The C locale is the process default (nothing here calls setlocale), so '.' is the separator.
  int n = snprintf(results, max_results_len > 0 ? max_results_len : 0, "%d %.5f %.5f %.5f %.5f %.3f %.2f",
                   (int)faces.size(), fx, fy, fw, fh, m.mean_size, cormax);
  if (n < 0 || n >= max_results_len) return -4;
  return m.count;
}

int SaveModel(const char* model_path) {
  FILE* f = fopen(ToPath(model_path).c_str(), "w");
  if (!f) return -5;
  fprintf(f, "PrestoModel 1\n");
  for (int i = 0; i < kNumModels; ++i) {
    const Model& m = g_models[i];
    fprintf(f, "model %d %d %.6f %.6f %.6f %d", i, m.count, m.mean_size, m.mean_x, m.mean_y,
            m.templ.empty() ? 0 : kTemplateSize);
    for (int k = 0; k < (int)m.templ.total(); ++k) fprintf(f, " %.6g", m.templ.at<float>(k));
    fprintf(f, "\n");
  }
  bool ok = !ferror(f);
  return (fclose(f) == 0 && ok) ? 0 : -6;
}

// Format: a line "PrestoModel 1", then any number of lines
// "model <id> <count> <mean_size> <mean_x> <mean_y> <template_size> <template_size^2 values>".
// Slots without a line are left empty.
int LoadModel(const char* model_path) {
  std::ifstream in(ToPath(model_path));
  if (!in) return -7;
  std::string word;
  int version = 0;
  if (!(in >> word >> version) || word != "PrestoModel" || version != 1) return -8;
  Model loaded[kNumModels];
  while (in >> word) {
    int id, ts;
    Model m;
    if (word != "model" || !(in >> id >> m.count >> m.mean_size >> m.mean_x >> m.mean_y >> ts) || id < 0 ||
        id >= kNumModels || (ts != 0 && ts != kTemplateSize))
      return -8;
    if (ts) {
      m.templ.create(ts, ts, CV_32F);
      for (int k = 0; k < ts * ts; ++k)
        if (!(in >> m.templ.at<float>(k))) return -8;
    }
    loaded[id] = m;
  }
  for (int i = 0; i < kNumModels; ++i) {
    loaded[i].roi[0] = g_models[i].roi[0]; loaded[i].roi[1] = g_models[i].roi[1];
    loaded[i].roi[2] = g_models[i].roi[2]; loaded[i].roi[3] = g_models[i].roi[3];
    loaded[i].flags = g_models[i].flags;
    g_models[i] = loaded[i];
  }
  return 0;
}

// A white image for Multiply compositing; 'L' / 'R' give a spotlight (a white ellipse fading to
// dark grey) centred towards that side.
int MakeMask(const char* mask_path, int width, int height, char mask_type) {
  if (width <= 0 || height <= 0) return -1;
  cv::Mat mask(height, width, CV_8UC1, cv::Scalar(255));
  if (mask_type == 'L' || mask_type == 'R') {
    double cx = width * (mask_type == 'L' ? 0.35 : 0.65), cy = height * 0.5;
    double rx = width * 0.45, ry = height * 0.6;
    for (int y = 0; y < height; ++y)
      for (int x = 0; x < width; ++x) {
        double d = std::hypot((x - cx) / rx, (y - cy) / ry);  // 1 at the ellipse edge
        double t = std::min(1.0, std::max(0.0, (d - 0.7) / 0.6));
        mask.at<uchar>(y, x) = cv::saturate_cast<uchar>(255 - t * (255 - 64));
      }
  }
  return cv::imwrite(ToPath(mask_path), mask) ? 0 : -1;
}

int InitLogging(const uint16_t* log_path) {
  std::string s;  // UTF-16 to UTF-8
  for (const uint16_t* p = log_path; p && *p; ++p) {
    uint32_t c = *p;
    if (c >= 0xD800 && c < 0xDC00 && p[1] >= 0xDC00 && p[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++p - 0xDC00);
    if (c < 0x80) s += (char)c;
    else if (c < 0x800) s += {(char)(0xC0 | c >> 6), (char)(0x80 | (c & 0x3F))};
    else if (c < 0x10000) s += {(char)(0xE0 | c >> 12), (char)(0x80 | ((c >> 6) & 0x3F)), (char)(0x80 | (c & 0x3F))};
    else s += {(char)(0xF0 | c >> 18), (char)(0x80 | ((c >> 12) & 0x3F)), (char)(0x80 | ((c >> 6) & 0x3F)), (char)(0x80 | (c & 0x3F))};
  }
  if (g_log.is_open()) g_log.close();
  g_log.open(ToPath(s.c_str()), std::ios::app);
  return g_log.is_open() ? 0 : -3;
}

void LogString(const char* message) {
  if (!g_log.is_open()) return;
  std::string s(message);
  g_log << s;
  if (s.empty() || s.back() != '\n') g_log << '\n';
  g_log.flush();
}

// The licence check: this stand-in always reports an expired licence (-2).
int DaysLeft(char* message) {
  char host[128] = "";
  gethostname(host, sizeof host - 1);
  snprintf(message, 256, "Machine id: %08zX", std::hash<std::string>()(host) & 0xFFFFFFFFu);
  return -2;
}

}  // extern "C"
