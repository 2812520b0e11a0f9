"""Makes tiny.onnx, a stand-in for the trained detector with the YOLOv8 layout.

Input `images` [1,3,640,640]; output [1, 4 + 4 classes, 400]. The image is averaged over 96x96
windows every 32 pixels (20 x 20 cells); each cell's box is that 96x96 window, and its class scores
are People = R - G - B, Hardhat = G - R - B, Vest = B - R - G, MEWP = R + G - 2B - 1, so a pure red,
green, blue or yellow patch of one window on a white background scores 1 for its label there only.
"""
import numpy as np
import onnx
from onnx import TensorProto, helper, numpy_helper

cells = 20
j, i = np.meshgrid(np.arange(cells), np.arange(cells))
centres_x = (32 * j + 16).reshape(-1)
centres_y = (32 * i + 16).reshape(-1)
boxes = np.stack([centres_x, centres_y, np.full(cells * cells, 96), np.full(cells * cells, 96)])
boxes = boxes.astype(np.float32).reshape(1, 4, cells * cells)

weights = np.array([[1, -1, -1], [-1, 1, -1], [-1, -1, 1], [1, 1, -2]], np.float32).reshape(4, 3, 1, 1)
bias = np.array([0, 0, 0, -1], np.float32)

nodes = [
    helper.make_node("AveragePool", ["images"], ["pooled"], kernel_shape=[96, 96], strides=[32, 32], pads=[32, 32, 32, 32]),
    helper.make_node("Conv", ["pooled", "weights", "bias"], ["scores"]),
    helper.make_node("Reshape", ["scores", "shape"], ["flat"]),
    helper.make_node("Concat", ["boxes", "flat"], ["output0"], axis=1),
]
graph = helper.make_graph(
    nodes, "tiny_detector",
    [helper.make_tensor_value_info("images", TensorProto.FLOAT, [1, 3, 640, 640])],
    [helper.make_tensor_value_info("output0", TensorProto.FLOAT, [1, 8, cells * cells])],
    [numpy_helper.from_array(weights, "weights"), numpy_helper.from_array(bias, "bias"),
     numpy_helper.from_array(np.array([1, 4, cells * cells], np.int64), "shape"),
     numpy_helper.from_array(boxes, "boxes")])
model = helper.make_model(graph, opset_imports=[helper.make_opsetid("", 13)])
model.ir_version = 7
onnx.checker.check_model(model)
onnx.save(model, __file__.replace("make_model.py", "tiny.onnx"))
