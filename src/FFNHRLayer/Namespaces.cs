// API.cs imports StringResources and MyTasksAdapter.cs aliases FFNHRLayer.Engine; no type from either is used.
namespace StringResources { }
namespace FFNHRLayer.Engine { }
