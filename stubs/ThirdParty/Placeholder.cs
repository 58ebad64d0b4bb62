namespace Spine { }
