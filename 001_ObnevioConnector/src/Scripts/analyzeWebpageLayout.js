// Read into GlobalResource.AnalyzeWebpageLayout at start; no code runs it.
