-- Checks a fault indication filter (a Lua expression over a fault, as FilterScript builds it)
-- by evaluating it against a sample fault.
-- ValidateFilterString(filter) returns the result as text, or nil and the error.
local M = {}

local function sample_fault()
  return {
    endpoint = "0101",
    affected = { Zone1 = true },
    level = "error",
    src_state = "active",
    ack_state = "unacknowledged",
    msgdata = {},
    string = string,
  }
end

function M.ValidateFilterString(filter)
  local chunk, err = load("return (" .. tostring(filter) .. "\n)", "filter", "t", sample_fault())
  if not chunk then
    return nil, err
  end
  local ok, result = pcall(chunk)
  if not ok then
    return nil, tostring(result)
  end
  return tostring(result ~= nil and result ~= false)
end

return M
